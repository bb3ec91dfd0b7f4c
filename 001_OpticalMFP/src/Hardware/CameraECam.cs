/*
 * Drives a USB video-class camera through the DirectShowCamera helper. Init opens the first camera
 * in its list at a configured resolution code clamped to 0..8, looks up that code's width and
 * height, sets fixed device controls and applies the default parameters. Exposure, gain and gamma
 * are sent to the device. Brightness, contrast and the colour settings are only stored in
 * _camParam and are applied in software by AdjustImage whenever GetImage fetches a frame.
 * StatusCode is set by opening, by starting and stopping capture and by GetStatus polling the
 * device, and GetStatusString reads it together with _errorString.
 */
namespace OpticalMFP.Hardware
{
    using System;

    /// <summary>
    /// CameraInterface
    /// </summary>
    public class CameraECam : CameraBase
    {
        /// <summary>
        /// Last parameters applied; SetParams compares its Exposure to decide whether the device
        /// exposure must be rewritten, and GetImage passes it to AdjustImage.
        /// </summary>
        private CameraParameters _camParam;
        /// <summary>
        /// Filled by OpenEcamCamera and handed out by GetDefaultParams.
        /// </summary>
        private CameraParameters _defaultCamParam;
        /// <summary>
        /// Frame size looked up once when the camera is opened; GetImage and the idle status text
        /// report these values.
        /// </summary>
        private int _imageWidth;
        private int _imageHeight;
        /// <summary>
        /// Detail text appended to the DRIVER_ERROR and CAMERA_ERROR status messages.
        /// </summary>
        private string _errorString;
        /// <summary>
        /// True only after a successful open; DeInit stops and closes the device only when it is
        /// set.
        /// </summary>
        private bool _connected;
        private DateTime _statusTime;

        public CameraECam()
        {
        }

        ~CameraECam()
        {
        }

        public override bool Init()
        {
            _connected = OpenEcamCamera();
            return _connected;
        }

        public override bool DeInit()
        {
            if( _connected ) 
            {
                DirectShowCamera.StopCamera();
                DirectShowCamera.CloseCamera();
            }
            return true;
        }

        public override bool GetStatus( out int status )
        {
            // The device is polled only once the current time is at least 10000000 ticks (one
            // second) past _statusTime. A non-zero device status then sets NO_CAMERA, which this
            // method never resets; otherwise the stored status is returned unchanged.
            if( ( DateTime.Now.Ticks >= _statusTime.Ticks + 10000000L ) && ( DirectShowCamera.GetCameraStatus() != 0 ) ) 
                StatusCode = NO_CAMERA;
            status = StatusCode;
            return true;
        }

        public override bool GetStatusString( out string statusString )
        {
            // Any code other than the four tested first, including CAMERA_ERROR, falls through to
            // the final branch.
            if( StatusCode == IDLE )
            {
                statusString = "Camera = USB Video Class. Width=" + _imageWidth.ToString("D1") + 
                    " Height=" + _imageHeight.ToString("D1");
            }
            else if( StatusCode == ACQUIRING )
            {
                statusString = "CAMERA ACQUIRING...";
            }
            else if( StatusCode == DRIVER_ERROR )
            {
                statusString = "DRIVER ERROR: " + _errorString;
            }
            // NO_CAMERA and CAMERA_ERROR.
            else if( StatusCode == NO_CAMERA )
            {
                statusString = "NO RESPONSE FROM ECAM CAMERA";
            }
            else
            {
                statusString = "CAMERA ERROR: " + _errorString;
            }
            return true;
        }

        /// <summary>
        /// Set camera parameters for currently open camera.
        /// </summary>
        /// <param name="camParam"></param>
        /// <returns></returns>
        public override bool SetParams( CameraParameters camParam )
        {
            // Exposure is rewritten only when it changes. If the device was acquiring, it is
            // stopped around the change and then restarted, so acquisition continues.
            if( camParam.Exposure != _camParam.Exposure ) 
            {
                int power = MilliSecsToCameraExposurePower( camParam.Exposure );
                bool isAcquiring = ( StatusCode == ACQUIRING ? true : false );
                if( isAcquiring ) DirectShowCamera.StopCamera();
                DirectShowCamera.SetExposure( power );
                if( isAcquiring ) DirectShowCamera.StartCamera();
            }

            // Gain and gamma are sent on every call. Gamma 0..100 is scaled to 40..500; 50 gives
            // 40 + 50 * 460 / 100 = 270.
            DirectShowCamera.SetGain( camParam.Gain );
            DirectShowCamera.SetGamma( 40 + ( camParam.Gamma * ( 500 - 40 ) / 100 ) );

            // update my copies of new values..
            _camParam.Exposure = camParam.Exposure;
            // Brightness, contrast and the colour settings are not sent to the device; storing
            // them here is what makes GetImage apply them.
            _camParam.Brightness = camParam.Brightness;
            _camParam.Contrast   = camParam.Contrast;
            _camParam.Gain = camParam.Gain;
            _camParam.Gamma = camParam.Gamma;
            _camParam.Red = camParam.Red;
            _camParam.Green = camParam.Green;
            _camParam.Blue = camParam.Blue;
            return true;
        }

        /// <summary>
        /// Copies the stored values member by member into the caller's parameters.
        /// </summary>
        public override bool GetParams( ref CameraParameters camParam )
        {
            camParam.Exposure = _camParam.Exposure;
            camParam.Brightness = _camParam.Brightness;
            camParam.Contrast = _camParam.Contrast;
            camParam.Gain = _camParam.Gain;
            camParam.Gamma = _camParam.Gamma;
            camParam.Red = _camParam.Red;
            camParam.Green = _camParam.Green;
            camParam.Blue = _camParam.Blue;
            return true;
        }

        public override bool GetDefaultParams( ref CameraParameters camParam )
        {
            camParam.Exposure = _defaultCamParam.Exposure;
            camParam.Brightness = _defaultCamParam.Brightness;
            camParam.Contrast = _defaultCamParam.Contrast;
            camParam.Gain = _defaultCamParam.Gain;
            camParam.Gamma = _defaultCamParam.Gamma;
            camParam.Red = _defaultCamParam.Red;
            camParam.Green = _defaultCamParam.Green;
            camParam.Blue = _defaultCamParam.Blue;
            return true;
        }

        /// <summary>
        /// Start Camera.
        /// </summary>
        /// <returns></returns>
        public override bool StartCapture()
        {
            DirectShowCamera.StartCamera();
            StatusCode = ACQUIRING;
            return true;
        }

        /// <summary>
        /// Capture an Image (does nothing for e-cam since can only capture continuously).
        /// </summary>
        /// <returns></returns>
        public override bool Capture()
        {
            StatusCode = ACQUIRING;
            return true;
        }

        /// <summary>
        /// Stop Camera.
        /// </summary>
        /// <returns></returns>
        public override bool StopCapture()
        {
            DirectShowCamera.StopCamera();
            // because Capture doesn't do anything for the e-cam camera module!
            if( StatusCode == ACQUIRING ) StatusCode = IDLE;
            return true;
        }

        /// <summary>
        /// Check if next image is ready.
        /// </summary>
        /// <returns></returns>
        public override bool IsNextImageReady()
        {
            return DirectShowCamera.IsNextImageReady();
        }

        /// <summary>
        /// Get next image.
        /// </summary>
        /// <param name="imageHeight"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageBytes"></param>
        /// <returns></returns>
        public override bool GetImage( out int imageHeight, out int imageWidth, out byte[] imageBytes )
        {
            // Dimensions come from the resolution chosen at open time, not from the frame itself.
            // The bytes are then adjusted in place for both luminance and colour before being
            // returned.
            imageHeight = _imageHeight;
            imageWidth = _imageWidth;
            imageBytes = DirectShowCamera.GetImageBytes();
            CameraBase.AdjustImage( imageBytes, _camParam, true, true ); 
            return true;
        }

        private bool OpenEcamCamera()
        {
            // Get resolution code for chosen camera (resolution is specified in the .cfg file, which sets a value in the registry).
            int resolution = G.GetCameraResolution();

            // Clamp the resolution code to the range 0 to 8.
            resolution = Math.Min( Math.Max( resolution, 0 ), 8 );

            // Only selection and opening are guarded. Any exception from them becomes
            // DRIVER_ERROR, while a false result from either maps to NO_CAMERA or CAMERA_ERROR
            // with a matching message.
            try
            {
                // Camera 0 is the first camera in a list!!!
                if( !DirectShowCamera.SelectCamera( 0 ) ) 
                {
                    StatusCode = NO_CAMERA;
                    _errorString = "";
                    return false;
                }
                if( !DirectShowCamera.OpenCamera( resolution ) ) 
                {
                    StatusCode = CAMERA_ERROR;
                    _errorString = "Resolution specified in .CFG file not supported.";
                    return false;
                }
            }
            catch( Exception ) 
            {
                StatusCode = DRIVER_ERROR;
                _errorString = "Device drivers not connected to Camera.";
                return false;
            }

            // Get width and height for given resolution code.
            int[] widthArray;
            int[] heightArray;
            DirectShowCamera.GetResolutions( out widthArray, out heightArray );
            // The clamped code must index both lists; a camera offering fewer resolutions than the
            // code reports CAMERA_ERROR instead of throwing.
            if( ( widthArray.Length <= resolution ) || ( heightArray.Length <= resolution ) ) 
            {
                StatusCode = CAMERA_ERROR;
                _errorString = "Resolution specified in .CFG file not supported.";
                return false;
            }
            _imageWidth = widthArray[resolution];
            _imageHeight = heightArray[resolution];

            // Initialise camera controls.  
            DirectShowCamera.SetBrightness( 0 );
            // 015 is decimal 15 in C#, which has no octal literals.
            DirectShowCamera.SetContrast( 015 );
            DirectShowCamera.SetSaturation( 32 );
            DirectShowCamera.SetSharpness( 16 );
            DirectShowCamera.SetWhiteBalance( 5000 );  // ie. it wont change at all
            // Default Contrast 10 gives AdjustImage a factor of 1.6, so the software adjustment
            // runs on every frame even at the defaults; Exposure 0 maps to exposure power 0.
            _defaultCamParam.Exposure = 0;
            _defaultCamParam.Brightness = 50;
            _defaultCamParam.Contrast   = 10;
            _defaultCamParam.Gain = 0;
            _defaultCamParam.Gamma = 50;
            _defaultCamParam.Red = 50;
            _defaultCamParam.Green = 50;
            _defaultCamParam.Blue = 50;
            // Applies the defaults to the device and copies them into _camParam, so later calls
            // compare against them.
            SetParams( _defaultCamParam );
            return true;
        }

        /// <summary>
        /// Each threshold roughly halves the previous one, and each later test overrides the
        /// earlier result, so the smallest matching threshold wins. For example, 100 ms passes the
        /// 750, 375 and 187 tests and gives -3, 10 ms gives -7, 750 ms or more gives 0, and exactly
        /// 0 is reset to 0.
        /// </summary>
        private int MilliSecsToCameraExposurePower( int milliSecs )
        {
            int power = 0;
            if( milliSecs < 750 ) power = -1;
            if( milliSecs < 375 ) power = -2;
            if( milliSecs < 187 ) power = -3;
            if( milliSecs < 92 ) power = -4;
            if( milliSecs < 45 ) power = -5;
            if( milliSecs < 22 ) power = -6;
            if( milliSecs < 11 ) power = -7;
            if( milliSecs == 0 ) power = 0;
            return power;
        }
    }
}
