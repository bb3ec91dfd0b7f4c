/*
 * Drives the lamp and shutter through a USB controller reached with pt2lib.dll: GPIO pins 1 and 2
 * move the shutter, and a two-byte I2C write sets lamp brightness. Init opens the controller by
 * vendor and product ID, configures the pins and I2C, then turns the lamp off and closes the
 * shutter before setting StatusCode to IDLE. Every lamp or shutter call needs a handle of 0 or
 * more and returns false otherwise. DeInit, also run by the finalizer, turns the lamp off, closes
 * the shutter and releases the handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace OpticalMFP.Hardware
{
    public class LampShutterReal : LampShutterBase
    {
        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbOpenID")]
        private static extern System.Int16 MchpUsbOpenID([In] System.UInt16 vendorId, [In] System.UInt16 productId);
        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbClose")]
        private static extern System.Boolean MchpUsbClose([In] System.Int16 handle);
        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbConfigureGPIO")]
        private static extern System.Boolean MchpUsbConfigureGPIO([In] System.Int16 handle, [In] System.Int32 pioNumber);
        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbGpioSet")]
        private static extern System.Boolean MchpUsbGpioSet([In] System.Int16 handle, [In] System.Int32 pioNumber, [In] System.Int32 state);

        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbI2CSetConfig")]
        private static extern System.Boolean MchpUsbI2CSetConfig(
            [In] System.Int16 handle,
            [In] System.Int32 crValue,
            [In] System.Int32 nValue
        );

        [DllImport("pt2lib.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MchpUsbI2CWrite")]
        private static extern System.Boolean MchpUsbI2CWrite(
            [In] System.Int16 handle,
            [In] System.Int32 byteCount,
            [In, Out] byte[] data,
            [In] byte address
        );

        /// <summary>
        /// -1 means no open controller; CloseUsbController and the exception path reset it to this
        /// value.
        /// </summary>
        private System.Int16 _usbHandle = -1;

        public LampShutterReal() : base()
        {
        }

        /// <summary>
        /// Runs DeInit when the object is collected, so the lamp goes off and the shutter closes if
        /// the controller is still open. With no handle, those calls just return false.
        /// </summary>
        ~LampShutterReal()
        {
            DeInit();
        }

        public override bool Init()
        {
            OpenUsbController();
            return (StatusCode == IDLE);
        }

        public override bool DeInit()
        {
            SetLamp(0);
            OpenShutter(false);
            CloseUsbController();
            return true;
        }

        public override bool GetStatus(out int status)
        {
            status = StatusCode;
            return true;
        }

        public override bool GetStatusString(out string statusString)
        {
            statusString = "";
            // Concatenation treats a null ErrorDetailString as empty.
            if (StatusCode == IDLE) statusString = "Lamp/Shutter = BRIRIREX Lamp/Shutter";
            else if (StatusCode == MOVING) statusString = "MOVING...";
            else if (StatusCode == DRIVER_ERROR) statusString = "LAMP/SHUTTER DRIVER ERROR";
            else if (StatusCode == NO_DEVICE) statusString = "NO RESPONSE FROM LAMP/SHUTTER";
            else if (StatusCode == DEVICE_ERROR) statusString = "LAMP/SHUTTER ERROR: " + ErrorDetailString;
            return true;
        }

        public override bool SetLamp(int brightness)
        {
            // Only the first two bytes of this buffer are sent.
            byte[] data = new byte[100];
            if (_usbHandle < 0) return false;
            // Clamps to 0..255 and splits the value into the high nibble in data[0] and the low
            // nibble shifted up in data[1]. For example, 200 gives 0x0C and 0x80, which is the
            // value shifted left four bits across the two bytes.
            brightness = Math.Min(Math.Max(brightness, 0), 255);
            data[0] = (byte)(brightness / 16);
            data[1] = (byte)((brightness % 16) * 16);
            // The address argument works out to 0x4D.
            return MchpUsbI2CWrite(_usbHandle, 2, data, 0x26 + 0x26 + 1);
        }

        public override bool OpenShutter(bool open)
        {
            bool success;
            if (_usbHandle < 0) return false;
            // Both pins are driven low first. If either write fails, both pins are configured as
            // GPIO again and the writes repeated, keeping only the last result.
            success = MchpUsbGpioSet(_usbHandle, 1, 0); // Close
            success &= MchpUsbGpioSet(_usbHandle, 2, 0);
            if (!success)
            {
                success = MchpUsbConfigureGPIO(_usbHandle, 1);
                success = MchpUsbConfigureGPIO(_usbHandle, 2);
                success = MchpUsbGpioSet(_usbHandle, 1, 0); // Close
                success = MchpUsbGpioSet(_usbHandle, 2, 0);
            }
            // A 100 ms pause separates releasing both pins from raising the one that moves the
            // shutter: pin 2 to open, pin 1 to close. The return value reflects only that final
            // write.
            Thread.Sleep(100);
            if (open) success = MchpUsbGpioSet(_usbHandle, 2, 1);
            else success = MchpUsbGpioSet(_usbHandle, 1, 1);
            return success;
        }

        private bool OpenUsbController()
        {
            try
            {
                // A negative handle means no controller was found, which is reported as NO_DEVICE.
                _usbHandle = MchpUsbOpenID(0x0424, 0x2731);
                if (_usbHandle < 0)
                {
                    StatusCode = NO_DEVICE;
                    return false;
                }
                // The result for pin 1 is not checked; a failure on pin 2 or in the I2C setup
                // closes the handle and sets DEVICE_ERROR.
                MchpUsbConfigureGPIO(_usbHandle, 1);
                if (!MchpUsbConfigureGPIO(_usbHandle, 2))
                {
                    CloseUsbController();
                    StatusCode = DEVICE_ERROR;
                    return false;
                }
                if (!MchpUsbI2CSetConfig(_usbHandle, 0, 1))
                {
                    CloseUsbController();
                    StatusCode = DEVICE_ERROR;
                    return false;
                }
                // The handle is valid at this point, so the lamp is switched off and the shutter
                // closed before the status becomes IDLE.
                SetLamp(0);
                OpenShutter(false);
                StatusCode = IDLE;
            }
            catch (Exception)
            {
                // Any exception from the native calls, such as the DLL not being found, leaves no
                // handle and sets DRIVER_ERROR.
                _usbHandle = -1;
                StatusCode = DRIVER_ERROR;
            }
            return (StatusCode == IDLE);
        }

        private bool CloseUsbController()
        {
            bool success = false;
            if (_usbHandle >= 0)
            {
                // Pin 8 is driven low before closing, and only the close result is returned. The
                // handle is reset even when nothing was open, so repeated calls do nothing.
                success = MchpUsbGpioSet(_usbHandle, 8, 0);
                success = MchpUsbClose(_usbHandle);
            }
            _usbHandle = -1;
            return success;
        }
    }
}
