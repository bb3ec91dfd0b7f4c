using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace OpticalMFP.Hardware
{
    /// <summary>
    /// The camera's video-proc-amp and camera-control interfaces.
    /// </summary>
    internal static partial class DirectShowCamera
    {
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        //	Gets the control interfaces of the selected camera.
        //	NOTES:
        //		Each stays null when the device does not have it; CloseCamera releases them.
        private static void AssignInterfaces()
        {
            if (_cameraMoniker == null) return;
            Guid iid = IID_IUnknown;
            _cameraMoniker.BindToObject(null, null, ref iid, out _VideoProcAmpObj);
            _iVideoProcAmp = _VideoProcAmpObj as IVideoProcAmp;
            _cameraMoniker.BindToObject(null, null, ref iid, out _CameraControlObj);
            _iCameraControl = _CameraControlObj as ICameraControl;
        }
    }

    /// <summary>
    /// Video proc amp of a capture device (vidcap.h), in its vtable order up to Gain.
    /// </summary>
    [ComImport, Guid("4050560E-42A7-413a-85C2-09269A2D0F44"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IVideoProcAmp
    {
        void get_BacklightCompensation(out int value, out int flags);
        void put_BacklightCompensation(int value, int flags);
        void get_Brightness(out int value, out int flags);
        void put_Brightness(int value, VideoProcAmpFlags flags);
        void get_ColorEnable(out int value, out int flags);
        void put_ColorEnable(int value, int flags);
        void get_Contrast(out int value, out int flags);
        void put_Contrast(int value, VideoProcAmpFlags flags);
        void get_Gamma(out int value, out int flags);
        void put_Gamma(int value, VideoProcAmpFlags flags);
        void get_Saturation(out int value, out int flags);
        void put_Saturation(int value, VideoProcAmpFlags flags);
        void get_Sharpness(out int value, out int flags);
        void put_Sharpness(int value, VideoProcAmpFlags flags);
        void get_WhiteBalance(out int value, out int flags);
        void put_WhiteBalance(int value, VideoProcAmpFlags flags);
        void get_Gain(out int value, out int flags);
        void put_Gain(int value, VideoProcAmpFlags flags);
    }

    /// <summary>
    /// Camera control of a capture device (vidcap.h), in its vtable order up to Exposure.
    /// </summary>
    [ComImport, Guid("2BA1785D-4D1B-44EF-85E8-C7F1D3F20184"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICameraControl
    {
        void get_Exposure(out int value, out int flags);
        void put_Exposure(int value, int flags);
    }
}
