/*
 * Wraps a DirectShow video input device through DirectShowLib and the Camera_NET Camera class.
 * Devices are enumerated once into a cached list. SelectCamera picks one by index and stores its
 * moniker, GetResolutions reads that moniker's modes, and OpenCamera builds the capture graph at a
 * chosen mode, picking device 0 itself if nothing was selected. StartCamera and StopCamera run and
 * stop the graph, and the image calls return camera data only while both a moniker and a Camera
 * exist. CloseCamera releases the control COM objects and drops the camera, so OpenCamera must run
 * again before capturing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using Camera_NET;


namespace OpticalMFP.Hardware
{
	/// <summary>
	/// Methods to interface with a DirectShow based camera.
	/// </summary>
    internal static partial class DirectShowCamera
    {
        /// <summary>
        /// Built on first use by GetCameraNames or SelectCamera and then reused. Indices therefore
        /// agree between the two, but devices attached later are not seen.
        /// </summary>
        private static List<DsDevice> _deviceList;
        /// <summary>
        /// Moniker of the selected device; null means no camera is selected, and each capture
        /// method checks it.
        /// </summary>
        public static System.Runtime.InteropServices.ComTypes.IMoniker _cameraMoniker;
        /// <summary>
        /// Control interfaces used by the Set... methods; each setter does nothing while its
        /// interface is null, as it is after CloseCamera.
        /// </summary>
        private static IVideoProcAmp _iVideoProcAmp;
        private static ICameraControl _iCameraControl;
        /// <summary>
        /// COM objects behind the interfaces, released in CloseCamera.
        /// </summary>
        private static object _VideoProcAmpObj;
        private static object _CameraControlObj;
        private static Camera _camera;
        /// <summary>
        /// Modes of the selected device as last read by GetResolutions or OpenCamera; resolution
        /// indices refer to this list.
        /// </summary>
        private static ResolutionList _resolutionList;
        private static int _width;
        private static int _height;
        /// <summary>
        /// Last value passed to SetGain, kept even when no interface received it.
        /// </summary>
        private static int _gain;
        /// <summary>
        /// Buffer of width * height * 3 bytes sized by OpenCamera; GetImageBytes returns it when no
        /// camera is open.
        /// </summary>
        private static byte[] _dummyBytes;

        //	Returns the number of camera and outputs the names.
        public static int GetCameraNames(out string[] cameraNames)
        {
            if (_deviceList == null)
            {
                _deviceList = new List<DsDevice>(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice));
            }
            cameraNames = new string[_deviceList.Count];
            for (int i = 0; i < _deviceList.Count; ++i)
            {
                cameraNames[i] = _deviceList[i].Name;
            }
            return cameraNames.Length;
        }

        //	Select the camera.
		//	NOTES:
		//		Initializes _cameraMoniker.
        public static bool SelectCamera(int cameraIndex)
        {
            if (_deviceList == null)
            {
                _deviceList = new List<DsDevice>(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice));
            }
            // An out-of-range index clears the selection rather than keeping the previous camera,
            // and the return value reports whether a device was chosen.
            if ((cameraIndex >= 0) && (cameraIndex < _deviceList.Count))
            {
                _cameraMoniker = _deviceList[cameraIndex].Mon;
            }
            else _cameraMoniker = null;
            // AssignInterfaces runs even when the selection was just cleared.
            AssignInterfaces();
            return _cameraMoniker != null;
        }
        
         //	Returns the number of resolutions and outputs the resolutions.
        public static int GetResolutions(out int[] width, out int[] height)
        {
			CameraChoice cameraChoice = new CameraChoice();
			cameraChoice.UpdateDeviceList();
            // Without a selected camera both arrays are empty and the count is 0. Otherwise the
            // arrays are parallel, with entry i of each describing mode i.
            if (_cameraMoniker != null)
            {
                _resolutionList = Camera.GetResolutionList(_cameraMoniker);
                width = new int[_resolutionList.Count];
                height = new int[_resolutionList.Count];
                for (int i = 0; i < _resolutionList.Count; ++i)
                {
                    width[i] = _resolutionList[i].Width;
                    height[i] = _resolutionList[i].Height;
                }
            }
            else
            {
                width = new int[0];
                height = new int[0];
            }
            return width.Length;
        }

        //	Make camera ready to capture images.
        public static bool OpenCamera(int resolutionIndex)
        {
            // Falls back to the first device when none was selected; if that also fails, the
            // method returns false without touching _camera.
            if (_cameraMoniker == null) SelectCamera(0);
            if (_cameraMoniker == null) return false;
            _resolutionList = Camera.GetResolutionList(_cameraMoniker);
            // Clamps the index into the list; for example, with 5 modes an index of 9 becomes 4
            // and -1 becomes 0.
            resolutionIndex = Math.Min(Math.Max(resolutionIndex, 0), _resolutionList.Count-1);
            // One Camera is created and reused across repeated OpenCamera calls until CloseCamera
            // discards it.
            if (_camera == null)
            {
                _camera = new Camera();
            }
            _camera.Resolution = _resolutionList[resolutionIndex];
            _camera.Initialize(_cameraMoniker);
            _camera.BuildGraph();
            // Three bytes per pixel, so 1280 x 720 gives 2,764,800 bytes.
            _dummyBytes = new byte[_camera.Resolution.Width * _camera.Resolution.Height * 3];
            return true;
        }

        //	Start capturing images.
        public static bool StartCamera()
        {
            try
            {
				// If OpenCamera has not created a camera this does nothing and still returns true;
				// only an exception from RunGraph yields false.
				if (_camera != null) _camera.RunGraph();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops the camera from capturing images.
        /// </summary>
        public static void StopCamera()
        {
            if (_camera != null) _camera.StopGraph();
        }
    
        /// <summary>
        /// Disables the camera and cleanup resources, turn off camera power, etc.
        /// </summary>
        public static void CloseCamera()
        {
            // Releases the COM objects before dropping the references, then tears down the graph.
            // The selection is cleared as well, so SelectCamera or OpenCamera's fallback must pick
            // a device again.
            if (_CameraControlObj != null) Marshal.ReleaseComObject(_CameraControlObj);
            if (_VideoProcAmpObj != null) Marshal.ReleaseComObject(_VideoProcAmpObj);
            _CameraControlObj = null;
            _VideoProcAmpObj = null;
            _iCameraControl = null;
            _iVideoProcAmp = null;
            _cameraMoniker = null;
            if (_camera != null) _camera.CloseAll();
            _camera = null;
        }

        //	Gets the status of the camera, normal (0) or returns an error.
        public static int GetCameraStatus()
        {
            // Always reports normal status.
            return 0;
        }

        /// <summary>
        /// Returns true if the next image is ready.
        /// </summary>
        public static bool IsNextImageReady()
        {
            bool status = false;
            // SelectCamera alone sets the moniker, but only OpenCamera creates _camera.
            if (_cameraMoniker != null && _camera != null)
            {
                status = _camera.IsNextImageReady();
            }
            return status;
        }

        /// <summary>
        /// Returns a bitmap image, or null if no camera is selected. This assumes that
        /// IsNextImageReady has returned true.
        /// </summary>
        public static System.Drawing.Bitmap GetImage()
        {
            Bitmap bmp = null;
            if (_cameraMoniker != null && _camera != null)
            {
                bmp = _camera.SnapshotSourceImage();
            }
            return bmp;
        }

        public static byte[] GetImageBytes()
        {
            // With no camera selected or opened, this returns the buffer sized by the last
            // OpenCamera, or null if OpenCamera never ran.
            if (_cameraMoniker != null && _camera != null) return _camera.GetNextImageBytes();
            return _dummyBytes;
        }

        public static void SetExposure(int exposure)
        {
            if (_iCameraControl != null)
            {
                // An exposure of 0 switches the camera to automatic exposure; any other value is
                // applied as a manual setting.
                if (exposure == 0) _iCameraControl.put_Exposure(exposure, (int)CameraControlFlags.Auto);
                else _iCameraControl.put_Exposure(exposure, (int)CameraControlFlags.Manual);
            }
        }

        public static void SetBrightness(int value)
        {
            if (_iVideoProcAmp != null)
            {
                // Each video setting is applied with the Manual flag.
                _iVideoProcAmp.put_Brightness(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetContrast(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_Contrast(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetSaturation(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_Saturation(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetSharpness(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_Sharpness(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetGamma(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_Gamma(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetWhiteBalance(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_WhiteBalance(value, VideoProcAmpFlags.Manual);
            }
        }

        public static void SetGain(int value)
        {
            if (_iVideoProcAmp != null)
            {
                _iVideoProcAmp.put_Gain(value, VideoProcAmpFlags.Manual);
            }
            // Stored whether or not an interface was available.
            _gain = value;
        }
    }
}
