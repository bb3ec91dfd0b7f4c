/*
 * Mutable pulse parameters the controller reads to build and repeat a piezo drive waveform.
 */
namespace BRIRIREX.Piezo
{
    public class WaveformSettings
    {
        public short Peak {get;set;}
        public ushort PeakDly {get;set;}
        public double PeakCurve {get;set;}
        public short Tail {get;set;}
        public ushort TailDly {get;set;}
        public double TailCurve {get;set;}
        /// <summary>
        /// Used as a point index, so it must stay below 256.
        /// </summary>
        public ushort SlipTime {get;set;}
        public ushort PulseDly {get;set;}
        public byte PulseCount {get;set;}

        public WaveformSettings()
        {
        }
    }
}
