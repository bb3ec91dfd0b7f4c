/*
 * Wraps an IDS uEye camera through the uEye .NET library. Init reads the resolution code and calls
 * OpenUEyeCamera, which creates and initialises the camera, selects packed blue-green-red pixels,
 * disables hardware gamma and colour correction and optionally enables 2x binning. It also applies
 * model-specific defaults and allocates an image buffer plus a second memory used for saving and
 * recording. Acquisition runs through StartCapture, Capture and StopCapture, and GetImage copies
 * the active camera memory into a reused byte array and adjusts brightness and contrast in
 * software. Most driver calls store their return code in _uEyeCode, which decides StatusCode and
 * appears in the CAMERA_ERROR status text.
 */
namespace OpticalMFP.Hardware
{
    using System;
    using System.Runtime.InteropServices;
    using uEye;
    using uEye.Types;
    using uEye.Tools;
    using uEye.Defines;

    /// <summary>
    /// Camera interface for the IDS uEye UI-359xSE camera.
    /// </summary>
    public class CameraIDSuEye : CameraBase
    {
        /// <summary>
        /// Null until OpenUEyeCamera runs and again after CloseUEyeCamera; GetImage checks for
        /// null, while the other members use it directly.
        /// </summary>
        protected uEye.Camera UEyeCamera;
        /// <summary>
        /// Created only once the image memory has been allocated; used by the recording methods.
        /// </summary>
        protected uEye.Tools.Video UEyeVideo;

        private CameraParameters _camParam;
        private CameraParameters _defaultCamParam;
        /// <summary>
        /// Return code of the most recent driver call; GetStatusString prints it for CAMERA_ERROR.
        /// </summary>
        private int _uEyeCode;
        private int _imageWidth;
        private int _imageHeight;
        private int _videoId;
        /// <summary>
        /// Id of the second camera memory used by SaveImageToFile and AddToRecording; 0 means none
        /// is allocated, which CloseUEyeCamera relies on.
        /// </summary>
        private int _videoMemId;
        /// <summary>
        /// Resolution code read on each Init; only the value 2 changes anything, by turning on 2x
        /// binning.
        /// </summary>
        private int _resolution;
        /// <summary>
        /// Allocated on the first GetImage at width * height * 3 bytes and reused afterwards. The
        /// same array is handed to every caller, so each GetImage overwrites the bytes a caller
        /// received before.
        /// </summary>
        private byte[] _imageBytes;
        private string _cameraModel;

        private const int UEYE_SUCCESS = 0;
        /// <summary>
        /// Driver code that GetStatus maps to NO_CAMERA; any other non-zero code maps to
        /// CAMERA_ERROR.
        /// </summary>
        private const int UEYE_CAMERA_NOT_CONNECTED = 111;

        public CameraIDSuEye()
        {
            _imageHeight = 0;
            _imageWidth = 0;
            _imageBytes = null;
        }
        
        /// <summary>
        /// Destructor - De-initialise camera.
        /// </summary>
        ~CameraIDSuEye()
        {
            // DeInit swallows any exception from closing, so finalisation does not throw from
            // here.
            DeInit();
        }

        /// <summary>
        /// Initialise pointers to camera and open camera.
        /// </summary>
        /// <returns></returns>
        public override bool Init()
        {
            _resolution = G.GetCameraResolution();
            try
            {
                OpenUEyeCamera();
                // Opening reports failure through StatusCode rather than a return value, so
                // success means it reached IDLE; an exception escaping it is treated as a driver
                // fault.
                return (StatusCode == CameraBase.IDLE);
            }
            catch( Exception )
            {
                StatusCode = DRIVER_ERROR;
                return false;
            }
        }

        /// <summary>
        /// Frees and closes camera, and frees DLL handles.
        /// </summary>
        /// <returns></returns>
        public override bool DeInit()
        {
            try
            {
                CloseUEyeCamera();
            }
            catch( Exception ) {} 
            return true;
        }

        /// <summary>
        /// Return camera status. Sets camera status to:
        ///    CAMERA_ERROR or NO_CAMERA
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public override bool GetStatus( out int status )
        {
            bool isActive;
            // A successful check leaves StatusCode as it was, so an IDLE or ACQUIRING state is
            // kept; only failures change it.
            _uEyeCode = (int) UEyeCamera.Acquisition.IsFinished( out isActive );
            if( _uEyeCode == UEYE_CAMERA_NOT_CONNECTED ) 
                StatusCode = NO_CAMERA;
            else if( _uEyeCode != UEYE_SUCCESS ) 
                StatusCode = CAMERA_ERROR;
            status = StatusCode;
            return true;
        }

        /// <summary>
        /// Return a status strong identifying camera and status
        /// </summary>
        /// <param name="statusString"></param>
        /// <returns></returns>
        public override bool GetStatusString( out string statusString )
        {
            statusString = "";
            if( StatusCode == CameraBase.IDLE )
            {
                statusString = "Camera = IDS uEye " + _cameraModel + ".";
            }
            else if( StatusCode == CameraBase.ACQUIRING )
            {
                statusString = "CAMERA ACQUIRING...";
            }
            else if( StatusCode == CameraBase.DRIVER_ERROR )
            {
                statusString = "IDS uEye Camera DRIVER ERROR";
            }
            else if( StatusCode == CameraBase.NO_CAMERA )
            {
                statusString = "NO RESPONSE FROM CAMERA";
            }
            else if( StatusCode == CameraBase.CAMERA_ERROR )
            {
                statusString = "CAMERA ERROR: Code = " + string.Format( "{0,1:D1}", _uEyeCode );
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
            if( camParam.Exposure != _camParam.Exposure ) 
            {
                // The frame rate is set to 1000 / exposure in ms, capped at 10 per second, before
                // the exposure itself: 100 ms gives 10 and 250 ms gives 4. An exposure of 0
                // divides to positive infinity in double arithmetic and is capped to 10.
                UEyeCamera.Timing.Framerate.Set( Math.Min( 1000.0 / (double)camParam.Exposure, 10.0 ) );
                UEyeCamera.Timing.Exposure.Set( (double) camParam.Exposure );
            }

            // Each remaining value is sent only when it differs from the stored one. Brightness
            // and Contrast have no hardware call and are used only by AdjustImage.
            if( camParam.Gain != _camParam.Gain ) 
                UEyeCamera.Gain.Hardware.Scaled.SetMaster( camParam.Gain );

            if( camParam.Gamma != _camParam.Gamma ) 
                UEyeCamera.Gamma.Software.Set( camParam.Gamma );
            
            if( camParam.Red != _camParam.Red ) 
                UEyeCamera.Gain.Hardware.Scaled.SetRed( camParam.Red );
            if( camParam.Green != _camParam.Green ) 
                UEyeCamera.Gain.Hardware.Scaled.SetGreen( camParam.Green );
            if( camParam.Blue != _camParam.Blue ) 
                UEyeCamera.Gain.Hardware.Scaled.SetBlue( camParam.Blue );

            // update my copies of new values.
            _camParam.Exposure = camParam.Exposure;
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
        /// Gets camera's present parameters.
        /// </summary>
        /// <param name="camParam"></param>
        /// <returns></returns>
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

        /// <summary>
        /// Gets camera's default parameters.
        /// </summary>
        /// <param name="camParam"></param>
        /// <returns></returns>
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

        public override bool StartCapture()
        {
            // The three return codes are added, so the total is zero when every call succeeds and
            // non-zero when any single call fails. Timing is reapplied from _camParam once
            // acquisition starts.
            _uEyeCode = (int) UEyeCamera.Acquisition.Capture();
            _uEyeCode += (int) UEyeCamera.Timing.Framerate.Set( Math.Min( 1000.0 / (double)_camParam.Exposure, 10.0 ) );
            _uEyeCode += (int) UEyeCamera.Timing.Exposure.Set( (double) _camParam.Exposure );
            if( _uEyeCode != UEYE_SUCCESS ) 
            {   
                StatusCode = CAMERA_ERROR;
                return false;
            }
            StatusCode = ACQUIRING;
            return true;
        }

        public override bool Capture()
        {
            // Freeze takes a single frame; StatusCode stays ACQUIRING until StopCapture sets IDLE.
            _uEyeCode = (int) UEyeCamera.Acquisition.Freeze();
            if( _uEyeCode != UEYE_SUCCESS ) 
            {   
                StatusCode = CAMERA_ERROR;
                return false;
            }
            StatusCode = ACQUIRING;
            return true;
        }

        public override bool StopCapture()
        {
            _uEyeCode = (int) UEyeCamera.Acquisition.Stop();
            if( _uEyeCode != UEYE_SUCCESS ) 
            {   
                StatusCode = CAMERA_ERROR;
                return false;
            }
            StatusCode = IDLE;
            return true;
        }

        /// <summary>
        /// Determine if next image from camera is ready.
        /// </summary>
        /// <returns></returns>
        public override bool IsNextImageReady()
        {
            bool isActive;
            // The driver code is kept in _uEyeCode but not checked here; only the active flag is
            // returned.
            _uEyeCode = (int) UEyeCamera.Acquisition.IsFinished( out isActive );

            return isActive;
        }

        /// <summary>
        /// Get next image from camera.
        /// </summary>
        /// <param name="imageHeight"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageBytes"></param>
        /// <returns></returns>
        public override bool GetImage( out int imageHeight, out int imageWidth, out byte[] imageBytes )
        {
            // Without a camera the last buffer is returned as is, and the result is false only
            // when no buffer was ever allocated.
            if( UEyeCamera != null ) 
            {
                int mem;
                UEyeCamera.Memory.GetActive( out mem );
                // Width and height are read from the active memory on every call, but the buffer
                // size is fixed by the dimensions seen the first time.
                UEyeCamera.Memory.GetWidth( mem, ref _imageWidth );
                UEyeCamera.Memory.GetHeight( mem, ref _imageHeight );
                if( _imageBytes == null ) _imageBytes = new byte[_imageWidth * _imageHeight * 3];
                UEyeCamera.Memory.CopyToArray( mem, ref _imageBytes );
            }
            // Only luminance is adjusted here; colour balance is set through the hardware gains.
            CameraBase.AdjustImage( _imageBytes, _camParam, true, false ); 
            imageHeight = _imageHeight;
            imageWidth = _imageWidth;
            imageBytes = _imageBytes;
            return ( ( _imageBytes != null ) ? true : false );
        }

        /// <summary>
        /// Saves an image to a .bmp file.
        /// </summary>
        /// <param name="imageBytes"></param>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public override bool SaveImageToFile( byte[] imageBytes, string imageFileName )
        {
            // The caller's bytes are copied into the second camera memory and that memory is
            // written to the file, so the array must fit within it.
            IntPtr ptr;
            UEyeCamera.Memory.ToIntPtr( _videoMemId, out ptr );
            Marshal.Copy( imageBytes, 0, ptr, imageBytes.Length );

            _uEyeCode = (int) UEyeCamera.Image.Save( imageFileName, _videoMemId );
            return ( _uEyeCode == UEYE_SUCCESS );
        }

        /// <summary>
        /// Opens a .avi file for recording.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool StartRecording( string fileName )
        {
            // Each step runs only if the previous one returned success, so _uEyeCode holds the
            // first failure. The frame size is whatever GetImage last read, with quality 100 and
            // 10 frames per second; success also requires a non-zero video id.
            _uEyeCode = (int) UEyeVideo.Init( UEyeCamera, ref _videoId );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.SetImageSize( _videoId, ColorMode.BGR8Packed, 
                _imageWidth, _imageHeight );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.SetQuality( _videoId, 100 );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.Open( _videoId, fileName );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.SetFramerate( _videoId, 10 );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.Start( _videoId );
            if( _uEyeCode != UEYE_SUCCESS ) StatusCode = CAMERA_ERROR;
            return ( ( _uEyeCode == UEYE_SUCCESS ) && ( _videoId != 0 ) ? true : false );
        }

        /// <summary>
        /// Copies the current image to the video memory and adds it as a frame 
        /// to the AVI recording file.
        /// </summary>
        /// <param name="imageBytes"></param>
        /// <returns></returns>
        public override bool AddToRecording( byte[] imageBytes )
        {
            // Frames pass through the same second memory as SaveImageToFile; the result is true
            // only when both driver calls succeeded and the pointer is non-null.
            IntPtr ptr;
            _uEyeCode = (int) UEyeCamera.Memory.ToIntPtr( _videoMemId, out ptr );
            Marshal.Copy( imageBytes, 0, ptr, imageBytes.Length );
            if( _uEyeCode == UEYE_SUCCESS ) _uEyeCode = (int) UEyeVideo.AddFrame( _videoId, ptr );
            if( _uEyeCode != UEYE_SUCCESS ) StatusCode = CAMERA_ERROR;
            return ( ( _uEyeCode == UEYE_SUCCESS ) && ( ptr != IntPtr.Zero ) ? true : false );
        }

        /// <summary>
        /// Tidy up the recording.
        /// </summary>
        /// <returns></returns>
        public override bool StopRecording()
        {
            // Stops, closes and releases the recording in that order; their return codes are not
            // checked.
            UEyeVideo.Stop( _videoId );
            UEyeVideo.Close( _videoId );
            UEyeVideo.Exit( _videoId );
            return true;
        }

        private void OpenUEyeCamera()
        {
            // Calling Init again while the camera is open does not reopen it. After the driver
            // could not open it, a new attempt is made.
            if( UEyeCamera != null && StatusCode != NO_CAMERA ) return;

            // If initialisation fails, the new object is kept with NO_CAMERA, which the guard
            // above lets the next Init replace.
            UEyeCamera = new uEye.Camera();
            _uEyeCode = (int) UEyeCamera.Init();
            if( _uEyeCode != UEYE_SUCCESS ) 
            {
                StatusCode = NO_CAMERA;
                return;
            }

            SensorInfo sensorInfo;
            UEyeCamera.Information.GetSensorInfo( out sensorInfo );
            _cameraModel = sensorInfo.SensorName;

            // Packed blue-green-red gives the 3 bytes per pixel that AdjustImage and the width *
            // height * 3 buffer assume.
            UEyeCamera.PixelFormat.Set( ColorMode.BGR8Packed );
            UEyeCamera.Gamma.Hardware.SetEnable( false );
            UEyeCamera.Color.Correction.Set( ColorCorrectionMode.Disable );

            // 2x binning in both directions halves the width and height reported by the image
            // memory.
            if( _resolution == 2 ) UEyeCamera.Size.Binning.Set( BinningMode.Vertical2X | BinningMode.Horizontal2X );

            // Set default parameters specific to camera model.
            if( sensorInfo.SensorName == "UI325xLE-C" )
            {
                _camParam.Exposure = 100;
                _camParam.Brightness = 50;
                _camParam.Contrast   = 20;
                _camParam.Gain = 0;
                _camParam.Gamma = 50;
                _camParam.Red = 100;
                _camParam.Green = 50;
                _camParam.Blue = 0;
            }
            else if( sensorInfo.SensorName == "UI359xLE-C" )
            {
                _camParam.Exposure = 100;
                _camParam.Brightness = 50;
                _camParam.Contrast = 20;
                _camParam.Gain = 0;
                _camParam.Gamma = 50;
                _camParam.Red = 50;
                _camParam.Green = 50;
                _camParam.Blue = 50;
            }
            else 
            {
                _camParam.Exposure = 100;
                _camParam.Brightness = 50;
                _camParam.Contrast = 20;
                _camParam.Gain = 0;
                _camParam.Gamma = 50;
                _camParam.Red = 50;
                _camParam.Green = 50;
                _camParam.Blue = 50;
            }
            
            // All settings are pushed once at open so the device matches _camParam; afterwards
            // SetParams sends only values that change.
            UEyeCamera.Timing.Framerate.Set( Math.Min( 1000.0 / (double)_camParam.Exposure, 10.0 ) );
            UEyeCamera.Timing.Exposure.Set( (double) _camParam.Exposure );
            UEyeCamera.Gain.Hardware.Scaled.SetMaster( _camParam.Gain );
            UEyeCamera.BlackLevel.Offset.Set( 0 );
            UEyeCamera.Gamma.Software.Set( _camParam.Gamma );
            UEyeCamera.Gain.Hardware.Scaled.SetRed( _camParam.Red );
            UEyeCamera.Gain.Hardware.Scaled.SetGreen( _camParam.Green );
            UEyeCamera.Gain.Hardware.Scaled.SetBlue( _camParam.Blue );

            // Failing here or at the next allocation returns with DRIVER_ERROR before the defaults
            // are recorded, so Init reports failure.
            _uEyeCode = (int) UEyeCamera.Memory.Allocate();
            if( _uEyeCode != UEYE_SUCCESS ) 
            {
                StatusCode = DRIVER_ERROR;
                return;
            }

            UEyeVideo = new uEye.Tools.Video();

            _uEyeCode = (int) UEyeCamera.Memory.Allocate( ref _videoMemId, false );         
            if( _uEyeCode != UEYE_SUCCESS ) 
            {
                StatusCode = DRIVER_ERROR;
                return;
            }

            // Default camera settings.
            _defaultCamParam.Exposure = _camParam.Exposure;
            _defaultCamParam.Brightness = _camParam.Brightness;
            _defaultCamParam.Contrast = _camParam.Contrast;
            _defaultCamParam.Gain = _camParam.Gain;
            _defaultCamParam.Gamma = _camParam.Gamma;
            _defaultCamParam.Red = _camParam.Red;
            _defaultCamParam.Green = _camParam.Green;
            _defaultCamParam.Blue = _camParam.Blue;

            // IDLE is reached only when every step succeeded; Init tests for it.
            StatusCode = IDLE;
        }

        private void OnFrameEvent( object sender, EventArgs e )
        {
            
        }

        private void CloseUEyeCamera()
        {
            // The second memory is freed while the camera object still exists, then acquisition is
            // stopped and the camera exited. Clearing both references makes the next open create a
            // new camera.
            if( _videoMemId != 0 ) UEyeCamera.Memory.Free( _videoMemId );
            _videoMemId = 0;
            if( UEyeCamera != null ) 
            {
                UEyeCamera.Acquisition.Stop();
                UEyeCamera.Exit();
            }
            UEyeCamera = null;
            UEyeVideo = null;
        }
    }
}
