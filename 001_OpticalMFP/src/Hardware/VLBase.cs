/*
 * Base with simulated behaviour for the VL temperature controls: each virtual method does nothing
 * and returns true. This covers init, temperature redirection, PID settings, approach mode and
 * maximum temperature limits.
 */
namespace OpticalMFP.Hardware
{
    public class VLBase
    {
        /// <summary>
        /// Named approach-mode values; nothing in this class checks which one is passed.
        /// </summary>
        public const int MODE_FAST_SETTLE = 0;
        public const int MODE_NO_OVERSHOOT = 1;
        /// <summary>
        /// Starts at 0 and is never changed in this class.
        /// </summary>
        protected int StatusCode = 0; 

        public virtual bool Init()
        {
            return true;
        }

        public virtual bool DeInit()
        {
            return true;
        }

        public virtual bool RedirectTemperature(bool on)
        {
            return true;    // Simulation
        }

        public virtual bool SetRedirectPID(PIDParameters fastSettle, PIDParameters noOvershoot)
        {
            return true;    // Simulation
        }

        public virtual bool ClearRedirectPID()
        {
            return true;    // Simulation
        }

        public virtual bool SetApproachModeBank(int approachMode)
        {
            return true;    // Simulation
        }

        public virtual bool SetVLInternalMaxTempLimit(double mTemp)
        {
            return true;    // Simulation
        }

        /// <summary>
        /// Returns true without writing mTemp, so the caller's value comes back unchanged.
        /// </summary>
        public virtual bool GetVLMaxOverTemp(ref double mTemp)
        {
            return true;    // Simulation
        }

        public virtual bool SetVLMaxOverTemp(double mTemp)
        {
            return true;    // Simulation
        }
    }
}
