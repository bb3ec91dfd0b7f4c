/*
 * Holds a fixed buffer of 256 points, each a signed DAC level paired with an unsigned time value,
 * ready for the controller to fill and download.
 */
using System;

namespace BRIRIREX.Piezo
{
    public class WaveformPoint
    {
        public short DAC { get; set; }
        public ushort Time { get; set; }

        public override string ToString()
        {
            return String.Format("{0} : {1}", DAC, Time);
        }
    }

    public class Waveform
    {
        public const int MaxPoints = 256;

        public WaveformPoint[] Points { get; private set; }

        public Waveform()
        {
            Points = new WaveformPoint[MaxPoints];
            // Each slot gets its own point object, so callers can set fields without null checks.
            for (int index = 0; index < MaxPoints; index++)
            {
                Points[index] = new WaveformPoint();
            }
        }
    }
}
