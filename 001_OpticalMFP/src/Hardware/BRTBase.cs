/*
 * Defines the BRT module interface as virtual calls that report success without touching any
 * hardware, returning 0, an empty string or an empty array in their outputs. BRTReal overrides
 * each of them, and BRTSim overrides all but WriteBridgeConfig and SetFieldPDO, which keep this
 * default there. Code holding a BRTBase reference therefore gets CAN-backed or simulated behavior
 * depending on the instance it was given.
 */
namespace OpticalMFP.Hardware
{
    public class BRTBase
    {
        #region Fields

        /// <summary>
        /// Error code that the GetStatusString overrides compare with CANError.NoError; this class
        /// never assigns it, so it keeps the int default of 0 unless a subclass sets it.
        /// </summary>
        protected int StatusCode;

        #endregion

        #region Functions

        #region Init()

        public virtual bool Init()
        {
            return (true);
        }

        #endregion
        #region DeInit()

        public virtual bool DeInit()
        {
            return (true);
        }

        #endregion

        #region GetStatus()

        public virtual bool GetStatus(out int status)
        {
            status = 0;
            
            return (true);
        }

        #endregion
        #region GetStatusString()

        public virtual bool GetStatusString(out string statusString)
        {
            statusString = "";
            
            return (true);
        }

        #endregion

        #region DownloadCapsuleStrings()

        /// <summary>
        /// The default returns an empty capsule list with true, whereas BRTReal returns false when
        /// it finds no capsules.
        /// </summary>
        public virtual bool DownloadCapsuleStrings(
                out string[] capsule, out string errorString)
        {
            capsule = new string[0];
            errorString = "";
            return (true);
        }

        #endregion

        #region WriteBridgeConfig()

        public virtual bool WriteBridgeConfig(int channel,
                double currentLimit, double powerLimit, int driveMode,
                int calMode, double voltageLimit)
        {
            return (true);
        }

        #endregion

        #region RedirectTemperature()

        public virtual bool RedirectTemperature(string capsule)
        {
            return (true);
        }

        #endregion

        #region SetFieldPDO()

        public virtual bool SetFieldPDO(bool on)
        {
            return (true);
        }

        #endregion

        #region ReadUserTemperature()

        public virtual bool ReadUserTemperature(out double temperature)
        {
            temperature = 0;
            return (true);
        }

        #endregion

        #region MonitorPDO4()

        public virtual bool MonitorPDO4(out double value)
        {
            value = 0;
            return (true);
        }

        #endregion

        #endregion
    }
}
