// Stand-in for the IDS uEye .NET camera driver with no camera attached: every call answers
// that there is no camera, so CameraIDSuEye runs to its own "no camera" status.
using System;
using uEye.Defines;

namespace uEye.Defines
{
    public enum Status
    {
        Success = 0,
        NoSuccess = -1
    }

    public enum ColorMode { BGR8Packed }

    public enum ColorCorrectionMode { Disable }

    [Flags]
    public enum BinningMode
    {
        Vertical2X = 1,
        Horizontal2X = 2
    }
}

namespace uEye.Types
{
    public struct SensorInfo
    {
        public string SensorName;
    }
}

namespace uEye
{
    /// <summary>
    /// One setting of the camera (frame rate, exposure, gains, pixel format and so on).
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Every method of this class returns NoSuccess and keeps nothing, whatever value is
        /// passed. The uEye driver applies the setting to an opened camera and reports Success.
        /// </summary>
        public Status Set(double value) { return Status.NoSuccess; }
        public Status SetEnable(bool enable) { return Status.NoSuccess; }
        public Status SetMaster(int value) { return Status.NoSuccess; }
        public Status SetRed(int value) { return Status.NoSuccess; }
        public Status SetGreen(int value) { return Status.NoSuccess; }
        public Status SetBlue(int value) { return Status.NoSuccess; }
    }

    /// <summary>
    /// A mode of the camera (pixel format, colour correction, binning).
    /// </summary>
    public class ModeSetting
    {
        public Status Set(ColorMode mode) { return Status.NoSuccess; }
        public Status Set(ColorCorrectionMode mode) { return Status.NoSuccess; }
        public Status Set(BinningMode mode) { return Status.NoSuccess; }
    }

    public class SettingGroup
    {
        public readonly Setting Hardware = new Setting();
        public readonly Setting Software = new Setting();
        public readonly ModeSetting Correction = new ModeSetting();
        public readonly ModeSetting Binning = new ModeSetting();
        public readonly Setting Offset = new Setting();
        public readonly Setting Framerate = new Setting();
        public readonly Setting Exposure = new Setting();
    }

    public class GainGroup
    {
        public readonly HardwareGain Hardware = new HardwareGain();
    }

    public class HardwareGain
    {
        public readonly Setting Scaled = new Setting();
    }

    public class Acquisition
    {
        public Status Capture() { return Status.NoSuccess; }
        public Status Freeze() { return Status.NoSuccess; }
        public Status Stop() { return Status.NoSuccess; }

        /// <summary>
        /// Always reports an unfinished capture together with NoSuccess, so a caller that polls
        /// this method never sees a finished frame.
        /// </summary>
        public Status IsFinished(out bool finished)
        {
            finished = false;
            return Status.NoSuccess;
        }
    }

    public class Memory
    {
        public Status Allocate() { return Status.NoSuccess; }

        public Status Allocate(ref int memoryId, bool setAsActive)
        {
            return Status.NoSuccess;
        }

        public Status Free(int memoryId) { return Status.NoSuccess; }

        public Status GetActive(out int memoryId)
        {
            memoryId = 0;
            return Status.NoSuccess;
        }

        public Status GetWidth(int memoryId, ref int width) { return Status.NoSuccess; }
        public Status GetHeight(int memoryId, ref int height) { return Status.NoSuccess; }
        public Status CopyToArray(int memoryId, ref byte[] data) { return Status.NoSuccess; }

        public Status ToIntPtr(int memoryId, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            return Status.NoSuccess;
        }
    }

    public class Image
    {
        public Status Save(string fileName, int memoryId) { return Status.NoSuccess; }
    }

    public class Information
    {
        public Status GetSensorInfo(out Types.SensorInfo sensorInfo)
        {
            sensorInfo = new Types.SensorInfo();
            return Status.NoSuccess;
        }
    }

    public class Camera
    {
        public readonly Acquisition Acquisition = new Acquisition();
        public readonly SettingGroup Timing = new SettingGroup();
        public readonly GainGroup Gain = new GainGroup();
        public readonly SettingGroup Gamma = new SettingGroup();
        public readonly Memory Memory = new Memory();
        public readonly Image Image = new Image();
        public readonly Information Information = new Information();
        public readonly ModeSetting PixelFormat = new ModeSetting();
        public readonly SettingGroup Color = new SettingGroup();
        public readonly SettingGroup Size = new SettingGroup();
        public readonly SettingGroup BlackLevel = new SettingGroup();

        /// <summary>
        /// Init always returns NoSuccess, so no camera is ever opened. The uEye driver's Init opens
        /// an attached camera and returns Success.
        /// </summary>
        public Status Init() { return Status.NoSuccess; }
        public Status Exit() { return Status.NoSuccess; }
    }
}

namespace uEye.Tools
{
    public class Video
    {
        public Status Init(Camera camera, ref int videoId) { return Status.NoSuccess; }
        public Status SetImageSize(int videoId, ColorMode mode, int width, int height) { return Status.NoSuccess; }
        public Status SetQuality(int videoId, int quality) { return Status.NoSuccess; }
        public Status Open(int videoId, string fileName) { return Status.NoSuccess; }
        public Status SetFramerate(int videoId, double framerate) { return Status.NoSuccess; }
        public Status Start(int videoId) { return Status.NoSuccess; }
        public Status AddFrame(int videoId, IntPtr frame) { return Status.NoSuccess; }
        public Status Stop(int videoId) { return Status.NoSuccess; }
        public Status Close(int videoId) { return Status.NoSuccess; }
        public Status Exit(int videoId) { return Status.NoSuccess; }
    }
}
