/*
 * Simulated VersaLab that inherits all of its behavior from VLBase unchanged.
 */
namespace OpticalMFP.Hardware
{
    public class VLSim : VLBase
    {
        public VLSim()
        {
        }
    }
}
