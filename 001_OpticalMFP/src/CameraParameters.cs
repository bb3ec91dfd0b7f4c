/*
 * Holds eight integer camera settings; as a struct, it is copied whenever passed by value.
 */
namespace OpticalMFP
{
    public struct CameraParameters
    {
        public int Exposure;
        public int Brightness;
        public int Contrast;
        public int Gain;
        public int Gamma;
        public int Red;
        public int Green;
        public int Blue;
    }
}
