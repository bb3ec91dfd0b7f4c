namespace OpticalMFP.Hardware
{
    /// <summary>
    /// One PID set of the VersaLab redirect, as G reads it from OPVersalab.cfg and VLReal sends it
    /// to the module.
    /// </summary>
    public struct PIDParameters
    {
        public float NearKp;
        public float NearTi;
        public float NearTd;
        public float MaxOut;
        public float MinOut;
        public float MinRate;
        public float RampKp;
        public float RampTi;
        public float RampTd;
        public float MaxIE;
        public float BrkTime;
        public float BrkRate;
        public float RampAcc;
        public float TempBW;
        public float MinTempE;
        public float InitIE;
    }
}
