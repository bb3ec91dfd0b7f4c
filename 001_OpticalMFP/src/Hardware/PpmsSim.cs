/*
 * Simulated PPMS access: commands succeed with empty replies. ReadChannel returns 0 except for
 * channels 23 through 29, which take their value from GetTemperature on the object G.GetMv()
 * returns, discarding the reported mode. Every read reports success.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace OpticalMFP.Hardware
{
    public class PpmsSim : PpmsBase
    {
        public override int SendCommand(string command, out string reply, out string error)
        {
            reply = "";
            error = "";
            return 0;
        }

        public override bool ReadChannel(int channel, out Double value)
        {
            int mode = 0;
            value = 0;
            if ((channel >= 23) && (channel <= 29))
            {
                G.GetMv().GetTemperature(ref value, ref mode);
            }
            return true;
        }
    }
}
