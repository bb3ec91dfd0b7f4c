/*
 * Stands in for the BRT module without any CAN traffic. Capsule download waits five seconds and
 * returns two fixed names, and temperature redirection only records a flag. Both temperature reads
 * take their value from G.GetMv().GetTemperature, and Init returns false, unlike BRTBase and
 * BRTReal.
 */
using System;

namespace OpticalMFP.Hardware
{
    public class BRTSim : BRTBase
    {
        #region Fields

        /// <summary>
        /// True after RedirectTemperature is called with a non-empty capsule name, and false after
        /// an empty one.
        /// </summary>
        private bool _tempRedirected;

        #endregion

        #region Constructors

        ~BRTSim()
        {
            DeInit();
        }

        #region BRTSim()

        public BRTSim()
        {
        }

        #endregion

        #region Init()

        public override bool Init()
        {
            return false;
        }

        #endregion
        #region DeInit()

        public override bool DeInit()
        {
            return (true);
        }

        #endregion

        #endregion

        #region Functions

        #region GetStatus()

        public override bool GetStatus(out int status)
        {
            status = 0;
            return (true);
        }

        #endregion
        #region GetStatusString()

        public override bool GetStatusString(out string statusString)
        {
            statusString = "";
            if (StatusCode == (int)CANError.NoError)
            {
                statusString = "BRT module OK...";
            }
            return (true);
        }

        #endregion

        #region DownloadCapsuleStrings()

        public override bool DownloadCapsuleStrings(
                out string[] capsule, out string errorString)
        {
            // Delay to simulate reading sroms //
            DateTime timeStampStart = DateTime.Now;
            DateTime timeStampStop;
            // The loop spins on DateTime.Now and blocks the calling thread for the whole wait,
            // which is 5 * TicksPerSecond = 5 * 10,000,000 = 50,000,000 ticks.
            do
            {
                timeStampStop = DateTime.Now;
            } while (timeStampStop.Ticks < timeStampStart.Ticks + 5 * TimeSpan.TicksPerSecond);

            capsule = new string[] { "Probe1", "Probe2" };
            errorString = "";
            return (true);
        }

        #endregion

        #region RedirectTemperature()

        public override bool RedirectTemperature(string capsule)
        {
            _tempRedirected = capsule != "";
            return (true);
        }

        #endregion
        
        #region ReadUserTemperature()

        public override bool ReadUserTemperature(out double temperature)
        {
            int error = 0;
            temperature = 0;
            // The error code filled in by GetTemperature is ignored, so this always returns true.
            G.GetMv().GetTemperature(ref temperature, ref error);
            return (true);
        }

        #endregion

        #region MonitorPDO4()

        public override bool MonitorPDO4(out double value)
        {
            int error = 0;
            value = 0;
            // Because this reads the same source as ReadUserTemperature, it yields a value on
            // every call rather than only when a newer sample has arrived, as BRTReal does.
            G.GetMv().GetTemperature(ref value, ref error);
            return (true);
        }

        #endregion

        #endregion
    }
}
