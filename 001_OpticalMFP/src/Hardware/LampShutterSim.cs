/*
 * Simulated lamp and shutter: Init waits two seconds and succeeds, the status string reports
 * simulation, and every other call keeps the base no-op success.
 */
using System.Threading;

namespace OpticalMFP.Hardware
{
    public class LampShutterSim : LampShutterBase
    {
        public LampShutterSim() : base()
        {
        }

        public override bool Init()
        {
            Thread.Sleep(2000);
            return true;
        }

        public override bool GetStatusString(out string statusString)
        {
            statusString = "Lamp/Shutter = Simulated.";
            return true;
        }
    }
}
