/*
 * Base for lamp and shutter control. It defines the status codes, starts StatusCode at NO_DEVICE,
 * and makes every operation a no-op that reports success.
 */
namespace OpticalMFP.Hardware
{
    public class LampShutterBase
    {
        public const int IDLE = 0;
        public const int MOVING = 1;
        public const int DRIVER_ERROR = 2;
        public const int NO_DEVICE = 3;
        public const int DEVICE_ERROR = 4;
        /// <summary>
        /// The base GetStatus reports IDLE regardless of this field; LampShutterReal returns the
        /// field instead.
        /// </summary>
        protected int StatusCode = NO_DEVICE;
        protected string ErrorDetailString;

        public virtual bool Init() { return true; }
        public virtual bool DeInit() { return true; }
        public virtual bool GetStatus(out int status) { status = IDLE; return true; }
        public virtual bool GetStatusString(out string statusString) { statusString = ""; return true; }
        public virtual bool SetLamp(int brightness) { return true; }
        public virtual bool OpenShutter(bool open) { return true; }
    }
}
