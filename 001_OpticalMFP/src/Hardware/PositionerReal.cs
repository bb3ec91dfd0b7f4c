/*
 * Drives a piezo stage through a BRIRIREX.Piezo.Controller. Init reads per-speed waveform settings
 * from Waveform.cfg. OpenQdPiezo then programs the controller from an .xsvf or .svf file, brings
 * each axis from -27325 to 0 with its drive enabled, and marks the stage connected and IDLE. Each
 * move picks the slow, medium or fast waveform and makes one Step call on its axis, while Scan
 * passes straight to the controller; neither sends anything unless _connected is true. DeInit and
 * the finalizer return every axis to -27325, disable the drive and close the controller.
 */
using System;
using System.IO;

namespace OpticalMFP.Hardware
{
    public class PositionerReal : PositionerBase
    {
        private const int SLOW_PEAK = 27000;
        private const int MED_PEAK = 27000;
        private const int FAST_PEAK = 27000;
        private const int SLOW_PULSE_COUNT = 1;
        /// <summary>
        /// MED_PULSE_COUNT seeds both the working waveform and _waveformMed; FAST_PULSE_COUNT seeds
        /// _waveformFast.
        /// </summary>
        private const int MED_PULSE_COUNT = 16;
        private const int FAST_PULSE_COUNT = 255;

        /// <summary>
        /// Created on demand by OpenQdPiezo and set back to null by CloseQdPiezo.
        /// </summary>
        private BRIRIREX.Piezo.Controller _controller;

        /// <summary>
        /// The waveform passed to Step; each move replaces it with one of the three speed waveforms
        /// before stepping.
        /// </summary>
        private BRIRIREX.Piezo.WaveformSettings _waveformSettings;
        /// <summary>
        /// Speed waveforms: the constructor's values are defaults that ReadWaveformConfig
        /// overwrites key by key.
        /// </summary>
        private BRIRIREX.Piezo.WaveformSettings _waveformSlow;
        private BRIRIREX.Piezo.WaveformSettings _waveformMed;
        private BRIRIREX.Piezo.WaveformSettings _waveformFast;

        /// <summary>
        /// True only between a fully successful OpenQdPiezo and the next CloseQdPiezo; Scan and
        /// StepAxis test it before touching the controller.
        /// </summary>
        private Boolean _connected;

        // Constructor.
        public PositionerReal()
        {
            // Working waveform with peak 27000 and 16 pulses; only its peak differs from the
            // medium waveform.
            _waveformSettings = new BRIRIREX.Piezo.WaveformSettings();
            _waveformSettings.Peak = MED_PEAK;
            _waveformSettings.PeakDly = 100;
            _waveformSettings.PeakCurve = 2.0;
            _waveformSettings.Tail = 0;
            _waveformSettings.TailDly = 1;
            _waveformSettings.TailCurve = 999.0;
            _waveformSettings.SlipTime = 230;
            _waveformSettings.PulseDly = 0;
            _waveformSettings.PulseCount = MED_PULSE_COUNT;

            _waveformSlow = new BRIRIREX.Piezo.WaveformSettings();
            // The three speed waveforms share every setting and differ only in pulse count: 1 for
            // slow, 16 for medium, 255 for fast.
            _waveformSlow.Peak = 2700;
            _waveformSlow.PeakDly = 100;
            _waveformSlow.PeakCurve = 2.0;
            _waveformSlow.Tail = 0;
            _waveformSlow.TailDly = 1;
            _waveformSlow.TailCurve = 999.0;
            _waveformSlow.SlipTime = 230;
            _waveformSlow.PulseDly = 0;
            _waveformSlow.PulseCount = 1;

            _waveformMed = new BRIRIREX.Piezo.WaveformSettings();
            _waveformMed.Peak = 2700;
            _waveformMed.PeakDly = 100;
            _waveformMed.PeakCurve = 2.0;
            _waveformMed.Tail = 0;
            _waveformMed.TailDly = 1;
            _waveformMed.TailCurve = 999.0;
            _waveformMed.SlipTime = 230;
            _waveformMed.PulseDly = 0;
            _waveformMed.PulseCount = MED_PULSE_COUNT;

            _waveformFast = new BRIRIREX.Piezo.WaveformSettings();
            _waveformFast.Peak = 2700;
            _waveformFast.PeakDly = 100;
            _waveformFast.PeakCurve = 2.0;
            _waveformFast.Tail = 0;
            _waveformFast.TailDly = 1;
            _waveformFast.TailCurve = 999.0;
            _waveformFast.SlipTime = 230;
            _waveformFast.PulseDly = 0;
            _waveformFast.PulseCount = FAST_PULSE_COUNT;
        }

        // Deconstructor.
        ~PositionerReal()
        {
            // Runs on the finalizer thread at collection; if the stage is still connected, it
            // scans the axes back and disables the drive.
            DeInit();
        }

        public override Boolean Init()
        {
            // The config is read before opening so the waveforms are settled before any move; keys
            // left out keep the constructor defaults.
            ReadWaveformConfig();

            OpenQdPiezo();

            // False on any failure, and GetStatus and GetStatusString then give the cause.
            return (StatusCode == IDLE);
        }

        public override Boolean DeInit()
        {
            // A second call finds _controller null and _connected false, so it does nothing.
            CloseQdPiezo();

            return true;
        }

        public override Boolean GetStatus(out int status)
        {
            status = StatusCode;
            return true;
        }

        public override Boolean GetStatusString(out string statusString)
        {
            statusString = "";
            // DRIVER_ERROR and POSITIONER_ERROR append ErrorDetailString; the other codes use
            // fixed text.
            if (StatusCode == IDLE)
                statusString = "Positioner = QD Piezo.";
            else if (StatusCode == MOVING)
                statusString = "MOVING...";
            else if (StatusCode == DRIVER_ERROR)
                statusString = "POSITIONER DRIVER ERROR: " + ErrorDetailString;
            else if (StatusCode == NO_POSITIONER)
                statusString = "NO RESPONSE FROM POSITIONER";
            else if (StatusCode == POSITIONER_ERROR)
                statusString = "POSITIONER ERROR: " + ErrorDetailString;
            return true;
        }

        public override Boolean MoveX(Boolean forward, int speed)
        {
            SetSpeedParameters(speed);
            // Only X inverts the direction, so forward on X steps the controller backwards, while
            // Y and Z pass forward unchanged.
            return StepAxis(BRIRIREX.Piezo.Axis.X, _waveformSettings, !forward);
        }

        public override Boolean MoveY(Boolean forward, int speed)
        {
            SetSpeedParameters(speed);
            return StepAxis(BRIRIREX.Piezo.Axis.Y, _waveformSettings, forward);
        }

        public override Boolean MoveZ(Boolean forward, int speed)
        {
            SetSpeedParameters(speed);
            return StepAxis(BRIRIREX.Piezo.Axis.Z, _waveformSettings, forward);
        }

        public override Boolean Scan(BRIRIREX.Piezo.Axis axis, int ticks, int maxInc)
        {
            // Unlike the moves, exceptions from the controller are not caught here and reach the
            // caller; when disconnected the method sends nothing and returns false.
            if (_connected)
                _controller.Scan(axis, ticks, maxInc);
            return _connected;
        }

        private void OpenQdPiezo()
        {
            try
            {
                // A controller kept after a failed file search is reused; a new one is made only
                // after CloseQdPiezo has dropped the old one.
                if (_controller == null)
                    _controller = new BRIRIREX.Piezo.Controller();

                // First try the xsvf file.
                string progFile;
                // The .xsvf file wins if both exist; the .svf is tried only when the .xsvf is
                // absent.
                progFile = G.GetOptionFolder() + "\\System\\QdPiezo\\fpga_prog.xsvf";
                if (System.IO.File.Exists(progFile))
                {
                    _controller.Connect(progFile);
                }
                else
                {
                    // Try the svf file.
                    progFile = G.GetOptionFolder() + "\\System\\QdPiezo\\fpga_prog.svf";
                    if (System.IO.File.Exists(progFile))
                    {
                        _controller.Connect(progFile);
                    }
                    else
                    {
                        // Returns without connecting: _connected stays false and the controller
                        // object is kept, so moves send nothing and Init returns false.
                        StatusCode = POSITIONER_ERROR;
                        ErrorDetailString = "QD Positioner Program File not found.";
                        return;
                    }
                }

                // Per axis: drive to -27325 before enabling the drive, then to 0, each with maxInc
                // 500; CloseQdPiezo walks back the same way. An exception anywhere here jumps to
                // the handler with _connected still false.
                _controller.Scan(BRIRIREX.Piezo.Axis.X, -27325, 500);
                _controller.EnableDrive(BRIRIREX.Piezo.Axis.X);
                _controller.Scan(BRIRIREX.Piezo.Axis.X, 0, 500);
                _controller.Scan(BRIRIREX.Piezo.Axis.Y, -27325, 500);
                _controller.EnableDrive(BRIRIREX.Piezo.Axis.Y);
                _controller.Scan(BRIRIREX.Piezo.Axis.Y, 0, 500);
                _controller.Scan(BRIRIREX.Piezo.Axis.Z, -27325, 500);
                _controller.EnableDrive(BRIRIREX.Piezo.Axis.Z);
                _controller.Scan(BRIRIREX.Piezo.Axis.Z, 0, 500);

                // Set only after all three axes have come up.
                _connected = true;
                StatusCode = IDLE;
            }
            catch (Exception e)
            {
                // _controller is null only if its constructor threw, which counts as a driver
                // error rather than a device error.
                if (_controller == null)
                    StatusCode = DRIVER_ERROR;
                else if (e.Message == "FX2 device not attached")
                {
                    // Only this exact message text selects NO_POSITIONER; any other message is a
                    // positioner error.
                    StatusCode = NO_POSITIONER;
                    ErrorDetailString = "";
                }
                else
                    StatusCode = POSITIONER_ERROR;

                // Every branch of this handler ends with the exception message as the detail.
                ErrorDetailString = e.Message;
                _connected = false;
                // With _connected false, this skips the scan-back and only closes and drops the
                // controller.
                CloseQdPiezo();
            }
        }

        private void CloseQdPiezo()
        {
            if (_connected)
            {
                try
                {
                    // Returns each axis to -27325 before DisableDrive, mirroring the open
                    // sequence.
                    _controller.Scan(BRIRIREX.Piezo.Axis.X, -27325, 500);
                    _controller.Scan(BRIRIREX.Piezo.Axis.Y, -27325, 500);
                    _controller.Scan(BRIRIREX.Piezo.Axis.Z, -27325, 500);
                    _controller.DisableDrive();
                    _connected = false;
                }
                catch (Exception) { }
            }
            // Exceptions in the scan-back are swallowed above, so the controller is still closed
            // here.
            if (_controller != null)
                _controller.Close();
            // Dropping the controller makes the next Init construct a new one. Until then Scan and
            // the moves send nothing.
            _connected = false;
            _controller = null;
        }

        private void SetSpeedParameters(int speed)
        {
            // SPEED_SLOW and SPEED_FAST select their own waveforms; SPEED_MED and any other value,
            // 0 included, select medium.
            if (speed == SPEED_SLOW)
                _waveformSettings = _waveformSlow;
            else if (speed == SPEED_FAST)
                _waveformSettings = _waveformFast;
            else
                _waveformSettings = _waveformMed;
        }

        private Boolean StepAxis(BRIRIREX.Piezo.Axis axis, BRIRIREX.Piezo.WaveformSettings waveformSettings, Boolean forward)
        {
            try
            {
                // Returns true without stepping when disconnected, and false only when Step
                // throws; the exception itself is discarded.
                if (_connected)
                    _controller.Step(axis, waveformSettings, forward);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Public so the config can be reread; values apply to moves made after it returns, since
        /// each move reselects a speed waveform.
        /// </summary>
        public override void ReadWaveformConfig()
        {
            string str = "";
            double d = 0.0;

            // The path is built from the option folder; the Slow, Medium and Fast sections each
            // take the same nine keys.
            string filePath = G.GetOptionFolder() + "\\System\\QdPiezo\\Waveform.cfg";

            // str is reset before every read, so a read that leaves it untouched counts as absent
            // instead of reusing the previous key's text.
            str = "";
            G.ReadConfigParameter(filePath, "Slow", "Peak", ref str);
            if (str != "")
            {
                // TryParse leaves d at 0 on bad text, so a non-empty value that fails to parse
                // sets the field to 0. The integer casts truncate, so 2700.9 becomes 2700.
                double.TryParse(str, out d);
                _waveformSlow.Peak = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "PeakDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.PeakDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "PeakCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                // Curve values are stored as doubles, so fractions survive here, unlike in the
                // integer fields.
                _waveformSlow.PeakCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "Tail", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.Tail = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "TailDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.TailDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "TailCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.TailCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "SlipTime", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.SlipTime = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "PulseDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformSlow.PulseDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Slow", "PulseCount", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                // PulseCount is stored as a byte, so it holds whole counts from 0 to 255.
                _waveformSlow.PulseCount = (byte)d;
            }

            // The Medium keys fill _waveformMed, which serves SPEED_MED and any unrecognised
            // speed.
            str = "";
            G.ReadConfigParameter(filePath, "Medium", "Peak", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.Peak = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "PeakDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.PeakDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "PeakCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.PeakCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "Tail", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.Tail = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "TailDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.TailDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "TailCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.TailCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "SlipTime", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.SlipTime = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "PulseDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.PulseDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Medium", "PulseCount", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformMed.PulseCount = (byte)d;
            }

            // The Fast keys fill _waveformFast, which serves only SPEED_FAST.
            str = "";
            G.ReadConfigParameter(filePath, "Fast", "Peak", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.Peak = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "PeakDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.PeakDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "PeakCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.PeakCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "Tail", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.Tail = (short)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "TailDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.TailDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "TailCurve", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.TailCurve = d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "SlipTime", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.SlipTime = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "PulseDelay", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.PulseDly = (ushort)d;
            }

            str = "";
            G.ReadConfigParameter(filePath, "Fast", "PulseCount", ref str);
            if (str != "")
            {
                double.TryParse(str, out d);
                _waveformFast.PulseCount = (byte)d;
            }

        }
    }
}
