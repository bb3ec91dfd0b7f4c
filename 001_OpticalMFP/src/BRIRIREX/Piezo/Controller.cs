using System;
using System.Threading;

namespace BRIRIREX.Piezo
{
	/// <summary>
	/// Keeps shadow copies of the relay states and the last output ticks per axis (index 0 = X, 1 =
	/// Y, 2 = Z). They are never read back from the board, so every register write that bypasses
	/// them leaves them stale.
	/// </summary>
	public class Controller : IDisposable
	{
        private bool _disposed = false;
        const double MinOutputVoltage = -12.0;
        const double MaxOutputVoltage = 60.0;

        public bool Connected
        {
            get { return _fpga.Connected; }
        }

        public bool Fx2Available
        {
            get { return _fpga.Fx2Available; }
        }

        public bool LinkAvailable
        {
            get { return _fpga.LinkAvailable; }
        }

        private FPGA _fpga = new FPGA();
        private bool[] _relays = new bool[3];
        private short[] _outputTicks = new short[3];

		public Controller ()
		{
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _fpga.Dispose();
            }

            _disposed = true;
        }

        public void SetFx2ID(ushort vid, ushort pid)
        {
            _fpga.SetFx2ID(vid, pid);
        }

        public void SetFx2ID(ushort vid, ushort pid, ushort did)
        {
            _fpga.SetFx2ID(vid, pid, did);
        }

        public void SetLinkID(ushort vid, ushort pid)
        {
            _fpga.SetLinkID(vid, pid);
        }

        public void SetLinkID(ushort vid, ushort pid, ushort did)
        {
            _fpga.SetLinkID(vid, pid, did);
        }

        public void Connect(string firmwarePath)
        {
            _fpga.Connect(firmwarePath);
        }

        public void Close()
        {
            _fpga.Close();
        }

        public void WriteScratchPad(ulong value)
        {
            _fpga.WriteRegister(1, value);
        }

        public ulong ReadScratchPad()
        {
            return _fpga.ReadRegister(1);
        }

        // switches on analogue outputs as required
        // NOTE: only enables output voltages, does not necessarily make them safe
        public void EnableDrive(Axis axis)
        {
            // Relays accumulate, and all three are rewritten together.
            if (axis.HasFlag(Axis.X)) _relays[0] = true;
            if (axis.HasFlag(Axis.Y)) _relays[1] = true;
            if (axis.HasFlag(Axis.Z)) _relays[2] = true;
            SetRelays();
        }

        // switches on analogue outputs as required
        // NOTE: only enables output voltages, does not necessarily make them safe
        public void EnableDrive()
        {
            EnableDrive(Axis.X | Axis.Y | Axis.Z);
        }

        // switches off analogue outputs as required
        public void DisableDrive(Axis axis)
        {
            if (axis.HasFlag(Axis.X)) _relays[0] = false;
            if (axis.HasFlag(Axis.Y)) _relays[1] = false;
            if (axis.HasFlag(Axis.Z)) _relays[2] = false;
            SetRelays();
        }

        // switches off analogue outputs as required
        public void DisableDrive()
        {
            DisableDrive(Axis.X | Axis.Y | Axis.Z);
        }

        // converts flag version of axis into int index
        private int GetAxisIndex(Axis axis)
        {
            // Only the first matching flag counts, so a combined value resolves to X, Y, then Z.
            // No axis flag gives -1.
            if (axis.HasFlag(Axis.X)) return 0;
            if (axis.HasFlag(Axis.Y)) return 1;
            if (axis.HasFlag(Axis.Z)) return 2;
            return -1;
        }

        // returns whether particular axis is enabled
        public bool IsDriveEnabled(Axis axis)
        {
            int index = GetAxisIndex(axis);
            if (index < 0) return false;
            return _relays[index];
        }

        // returns the output DAC ticks wrt zero offset
        public int OutputTicks(Axis axis)
        {
            int index = GetAxisIndex(axis);
            // -32768 is a sentinel for an unknown axis or an open relay.
            if (index < 0) return -32768;
            if (!_relays[index]) return -32768;
            return _outputTicks[index];
        }

        // returns the analogue output voltages currently generated
        public double OutputVoltage(Axis axis)
        {
            if (!IsDriveEnabled(axis)) return 0.0;
            // Ticks are shifted by 32768 into 0..65535, scaled over a 72 V span, offset by
            // MinOutputVoltage, then doubled. Example: 0 ticks gives (32768*72/65536 - 12)*2 = 48
            // V, and -32768 gives -24 V.
            return ((OutputTicks(axis) - -32768.0) * (72)/(0xffff+1) + MinOutputVoltage) * 2.0;
        }

        // checks to see if a piezo waveform is running
        public bool IsDriveBusy()
        {
            return (_fpga.ReadRegister(16) != 0);
        }

        // moves the specified axis with the specified settings and direction
        public void Step(Axis axis, WaveformSettings settings, bool forward)
        {
            Waveform wf = BuildWaveform(settings, forward);
            Step(axis, wf, settings.PulseDly, settings.PulseCount, 0);
        }

        // moves the specified axis with the specified settings
        public void Step(Axis axis, WaveformSettings settings)
        {
            Step(axis, settings.PulseDly, settings.PulseCount, 0);
        }

        // moves the specified axis with the pre-downloaded waveform
        public void Step(Axis axis, Waveform waveform, ushort pulseDly, byte pulseCnt, byte pointCnt)
        {
            int index = GetAxisIndex(axis);
            if (index < 0) return;
            
            DownloadWaveform(waveform);
            SetPulseSettings(pulseDly, pulseCnt, pointCnt);
            // The shadow is reset to 0 after a step, so a later ramp Scan starts from 0.
            _outputTicks[index] = 0;
            ExecuteWaveform(axis);
        }

        // moves the specified axis with the pre-downloaded waveform
        public void Step(Axis axis)
        {
            // Does not wait for busy and reuses whatever pulse settings were written last,
            // including Scan's.
            int index = GetAxisIndex(axis);
            if (index < 0) return;

            _outputTicks[index] = 0;
            ExecuteWaveform(axis);
        }

        //moves the specified axis with the pre-downloaded waveform
        public void Step(Axis axis, ushort pulseDly, byte pulseCnt, byte pointCnt)
        {
            int index = GetAxisIndex(axis);
            if (index < 0) return;

            // Waits so the pulse settings are not rewritten while a waveform is running.
            WaitDriveBusy();
            
            SetPulseSettings(pulseDly, pulseCnt, pointCnt);
            _outputTicks[index] = 0;
            ExecuteWaveform(axis);
        }

        // moves the axis directly to the specified position
        public void Scan(Axis axis, short ticks)
        {
            int index = GetAxisIndex(axis);
            if (index < 0) return;

            // output single value of ticks
            Waveform wf = new Waveform();
            wf.Points[0].DAC = ticks;
            wf.Points[0].Time = 1;
            for (int i = 1; i < wf.Points.Length; i++)
            {
                wf.Points[i].DAC = 0;
                wf.Points[i].Time = 1;
            }
            DownloadWaveform(wf);
            SetPulseSettings(0, 1, 1);
            _outputTicks[index] = ticks;
            ExecuteWaveform(axis);
        }

        // outputs the analogue waveform defined by the axis tick value for a maximum output increment
        public void Scan(Axis axis, int ticks, int maxIncrement)
        {
            int index = GetAxisIndex(axis);
            if (index < 0) return;
            // Already at the target, so nothing is written.
            if (_outputTicks[index] == ticks) return;

            Waveform wf = new Waveform();

            // generate waveform from _outputTicks[index] to specified ticks using a constant increment
            int count = wf.Points.Length - 1;
            for (int i = 0; i < wf.Points.Length; i++)
            {
                wf.Points[i].Time = 2000;

                // Example: from 0 to 1000 with maxIncrement 300, the points are 0, 300, 600, 900,
                // 1000, so count is 4 and five points are played.
                if (ticks >= _outputTicks[index])
                {
                    // specified value >= present value
                    int dac = _outputTicks[index] + (i * maxIncrement);
                    if (dac >= ticks)
                    {
                        // last point
                        wf.Points[i].DAC = (short)ticks;
                        count = i;
                        break;
                    }
                    else
                    {
                        // increment
                        wf.Points[i].DAC = (short)dac;
                    }
                }
                else
                {
                    // decremented set point
                    int dac = _outputTicks[index] - (i * maxIncrement);
                    if (dac <= ticks)
                    {
                        // last point
                        wf.Points[i].DAC = (short)ticks;
                        count = i;
                        break;
                    }
                    else
                    {
                        // decrement
                        wf.Points[i].DAC = (short)dac;
                    }
                }
            }
            DownloadWaveform(wf);
            // A ramp that fills all 256 points gives 0, which plays the whole waveform, as in Step.
            SetPulseSettings(0, 1, (byte)(count + 1));
            // A ticks value outside the short range wraps when cast.
            _outputTicks[index] = (short)ticks;
            ExecuteWaveform(axis);
        }

        // waits until waveform execution is not running
        private void WaitDriveBusy()
        {
            // Polls about every millisecond with no timeout.
            while (IsDriveBusy())
            {
                Thread.Sleep(1);
            }
        }

        // sets up the analogue output switches
        private void SetRelays()
        {
            int value = 0;
            for (int i = 0; i < _relays.Length; i++)
            {
                // Relay i maps to bit i. Example: X and Z give 5.
                if (_relays[i]) value |= (1 << i);
            }
            _fpga.WriteRegister(3, (ulong)value);
        }

        // downloads the pulse generator settings
        private void SetPulseSettings(ushort pulseDly, byte pulseCount, byte pointCount)
        {
            // Bits 16-31 hold the pulse delay, bits 8-15 the pulse count minus one, and bits 0-7
            // the point count. Scan's (0,1,1) gives 0x1. A pulseCount of 0, or a pulseDly above
            // 0x7FFF, makes the int negative, and the ulong cast then sets the high bits.
            ulong value = (ulong)((pulseDly << 16) | 
                          ((pulseCount - 1) << 8) |
                           (pointCount));
            _fpga.WriteRegister(4, value);
        }

        // executes the downloaded waveform through the specified axis
        private void ExecuteWaveform(Axis axis)
        {
            // The Axis flag value is written, not the index, so combined flags reach the board
            // unchanged.
            _fpga.WriteRegister(5, (ulong)axis);
        }

        // writes the waveform buffer into the analogue generator
        private void DownloadWaveform(Waveform waveform)
        {
            // Four bytes per point, so a full 256-point waveform is 1024 bytes.
            byte[] bytes = new byte[waveform.Points.Length * 4];

            // build the waveform
            WaitDriveBusy();
            
            for (int i = 0; i < waveform.Points.Length; i++)
            {
                // Big-endian DAC then Time per point, with the short's two's-complement bytes:
                // -27000 (0x9688) becomes 0x96, 0x88.
                bytes[i*4]   = (byte)(waveform.Points[i].DAC >> 8);
                bytes[i*4+1] = (byte)(waveform.Points[i].DAC & 0xff);
                bytes[i*4+2] = (byte)(waveform.Points[i].Time >> 8);
                bytes[i*4+3] = (byte)(waveform.Points[i].Time & 0xff);
            }

            _fpga.WriteFIFO(bytes);
            _fpga.WriteRegister(2, 0);
        }

        // builds an arc towards a power of the form y = m(x ^ power)
        private static void BuildArcLine(Waveform waveform, int x1, int x2, short y1, short y2, ushort time, double power)
        {
            // Fills points x1..x2-1 with y1 + yspan*((x-x1+1)/xspan)^power, so the last point
            // lands exactly on y2. Example: 0..4, 0->100, power 2 gives 6.25, 25, 56.25, 100. If
            // x2 <= x1, nothing is written.
            double xspan = x2-x1;
            double yspan = y2-y1;
            for (int x = x1; x < x2; x++)
            {
                double dy = yspan * Math.Pow((x - x1 + 1) / xspan, power);
                waveform.Points[x].DAC = (short)(dy + y1);
                waveform.Points[x].Time = time;
            }
        }

        // builds an arc towards a power of the form y = m(x ^ power)
        // from the end of the waveform backwards
        private static void BuildArcLineRev(Waveform waveform, int x1, int x2, short y1, short y2, ushort time, double power)
        {
            // Uses the mirrored ratio (x2-1-x)/xspan, which falls to 0, so the curve is steep
            // first and ends exactly on y2. Example: 0..4, 0->100, power 2 gives 43.75, 75, 93.75,
            // 100.
            double xspan = x2 - x1;
            double yspan = y2 - y1;
            for (int x = x1; x < x2; x++)
            {
                double dy = yspan * -Math.Pow((x - x2 + 1) / -xspan, power);
                waveform.Points[x].DAC = (short)(dy + y2);
                waveform.Points[x].Time = time;
            }
        }

        // builds a new waveform
        private static Waveform BuildWaveform(WaveformSettings settings, bool forward)
        {
            Waveform waveform = new Waveform();

            if (forward)
            {
                // Forward: points 0..SlipTime-1 rise from -27000 towards Peak. Point SlipTime
                // jumps to -Tail for one time unit. The rest return to -27000 at the last point.
                // Reverse mirrors the signs. A SlipTime of MaxPoints or more throws
                // IndexOutOfRangeException.
                BuildArcLine(waveform, 0, settings.SlipTime, -27000, settings.Peak, settings.PeakDly, settings.PeakCurve);
                waveform.Points[settings.SlipTime].DAC = (short)(-settings.Tail); waveform.Points[settings.SlipTime].Time = 1;
                BuildArcLineRev(waveform, settings.SlipTime+1, Waveform.MaxPoints, (short)(-settings.Tail), -27000, settings.TailDly, settings.TailCurve);
            }
            else
            {
                BuildArcLine(waveform, 0, settings.SlipTime, 27000, (short)(-settings.Peak), settings.PeakDly, settings.PeakCurve);
                waveform.Points[settings.SlipTime].DAC = settings.Tail; waveform.Points[settings.SlipTime].Time = 1;
                BuildArcLineRev(waveform, settings.SlipTime + 1, Waveform.MaxPoints, settings.Tail, 27000, settings.TailDly, settings.TailCurve);
            }

        return waveform;
        }
	}
}
