/*
 * Simulates a camera by serving one stored sample picture, shifted by the positioner's XY and
 * passed through AdjustImage with the current settings. Init must run first: it loads the sample
 * into _simImageBytes, sizes the output buffer and applies the defaults set in the constructor. A
 * capture is modelled only by time. StartCapture or Capture records a start time and sets
 * ACQUIRING, IsNextImageReady turns true once the exposure in milliseconds has elapsed, and
 * StopCapture returns to IDLE. GetImage can be called at any time and rebuilds the output from the
 * reference picture on every call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace OpticalMFP.Hardware
{
    public class CameraSim : CameraBase
    {
        /// <summary>
        /// Settings in force now: SetParams writes them, GetParams reads them back, and GetImage
        /// and IsNextImageReady use them.
        /// </summary>
        private CameraParameters _camParam;
        /// <summary>
        /// Defaults filled once by the constructor and applied by Init; GetDefaultParams hands them
        /// out whatever SetParams has done since.
        /// </summary>
        private CameraParameters _defaultCamParam;
        private int _imageWidth;
        private int _imageHeight;
        /// <summary>
        /// Reference picture at three bytes per pixel, row after row of _imageWidth * 3 bytes;
        /// after Init it is only read.
        /// </summary>
        private byte[] _simImageBytes;
        /// <summary>
        /// Output buffer of the same size that GetImage overwrites and returns on every call, so a
        /// caller holding an earlier image sees it replaced.
        /// </summary>
        private byte[] _movedImageBytes;
        /// <summary>
        /// When the current exposure began; IsNextImageReady compares the clock against it.
        /// </summary>
        private DateTime _exposureStartTime;

        // Constructor.
        public CameraSim()
        {
            // Specify the default camera parameters.
            _defaultCamParam.Exposure = 60;
            _defaultCamParam.Brightness = 50;
            _defaultCamParam.Contrast = 20;
            _defaultCamParam.Gain = 50;
            _defaultCamParam.Gamma = 50;
            _defaultCamParam.Red = 50;
            _defaultCamParam.Green = 50;
            _defaultCamParam.Blue = 50;
        }

        // Deconstructor.
        ~CameraSim()
        {
        }

        public override Boolean Init()
        {
            // The embedded Sample bitmap fixes the width and height of every image this class
            // returns.
            System.Drawing.Bitmap bitmap = Properties.Resources.Sample;
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            IntPtr imagePtr = bitmapData.Scan0;
            // Sized as width * height * 3 and filled in one block from Scan0; a 640 x 480 sample
            // would give 921,600 bytes.
            _simImageBytes = new byte[bitmap.Width * bitmap.Height * 3];
            _imageWidth = bitmap.Width;
            _imageHeight = bitmap.Height;
            System.Runtime.InteropServices.Marshal.Copy(imagePtr, _simImageBytes, 0, _simImageBytes.Length);
            // Each Init gets its own copy of the resource, which is no longer needed.
            bitmap.UnlockBits(bitmapData);
            bitmap.Dispose();
            // Allocated once here so GetImage reuses it instead of allocating per frame.
            _movedImageBytes = new byte[_imageHeight * _imageWidth * 3];

            // Starts from the defaults, so GetParams returns them until a caller calls SetParams.
            SetParams(_defaultCamParam);

            // Blocks the calling thread for one second before Init reports success.
            System.Threading.Thread.Sleep(1000);
            return true;
        }

        public override Boolean GetStatus(out int status)
        {
            // StatusCode is inherited from CameraBase; within this class only the capture methods
            // change it.
            status = StatusCode;
            return true;
        }

        public override Boolean GetStatusString(out string statusString)
        {
            statusString = "";
            // Any code other than the five status constants leaves the string empty.
            if (StatusCode == IDLE)
                statusString = "Camera = Simulated.";
            else if (StatusCode == ACQUIRING)
                statusString = "CAMERA ACQUIRING...";
            else if (StatusCode == DRIVER_ERROR)
                statusString = "DRIVER ERROR";
            else if (StatusCode == NO_CAMERA)
                statusString = "NO RESPONSE FROM CAMERA";
            else if (StatusCode == CAMERA_ERROR)
                statusString = "CAMERA ERROR";
            return true;
        }

        public override Boolean SetParams(CameraParameters camParam)
        {
            // Every field is copied as given, with no range check, and the call reports success
            // for any values.
            _camParam.Exposure = camParam.Exposure;
            _camParam.Brightness = camParam.Brightness;
            _camParam.Contrast = camParam.Contrast;
            _camParam.Gain = camParam.Gain;
            _camParam.Gamma = camParam.Gamma;
            _camParam.Red = camParam.Red;
            _camParam.Green = camParam.Green;
            _camParam.Blue = camParam.Blue;
            int camExp = MilliSecsToCameraExposurePower(camParam.Exposure);
            return true;
        }

        // Convert milliseconds to camera exposure power of 2.
        private int MilliSecsToCameraExposurePower(int milliSecs)
        {
            // Each later test overrides the one before, so the result is the tightest threshold
            // the value is under. For 60 ms, <750, <375, <187 and <92 hold but <45 does not,
            // giving -4. For 750 or more the result is 0, and anything under 2, zero and negatives
            // included, gives -10.
            int exp = 0;
            if (milliSecs < 750)
                exp = -1;
            if (milliSecs < 375)
                exp = -2;
            if (milliSecs < 187)
                exp = -3;
            if (milliSecs < 92)
                exp = -4;
            if (milliSecs < 45)
                exp = -5;
            if (milliSecs < 22)
                exp = -6;
            if (milliSecs < 11)
                exp = -7;
            if (milliSecs < 6)
                exp = -8;
            if (milliSecs < 3)
                exp = -9;
            if (milliSecs < 2)
                exp = -10;
            return exp;
        }

        public override Boolean GetParams(ref CameraParameters camParam)
        {
            // Overwrites every field of the caller's struct; as a ref argument, it must be
            // assigned before the call.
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

        public override Boolean GetDefaultParams(ref CameraParameters camParam)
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

        public override Boolean StartCapture()
        {
            // Calling this again while already acquiring restarts the exposure timer.
            _exposureStartTime = DateTime.Now;
            StatusCode = ACQUIRING;
            return true;
        }

        public override Boolean Capture()
        {
            // Behaves exactly like StartCapture: restarts the timer and sets ACQUIRING.
            _exposureStartTime = DateTime.Now;
            StatusCode = ACQUIRING;
            return true;
        }

        public override Boolean StopCapture()
        {
            // Only ACQUIRING becomes IDLE; an error code or any other status is left as it is.
            if (StatusCode == ACQUIRING)
                StatusCode = IDLE;
            return true;
        }

        public override Boolean IsNextImageReady()
        {
            Boolean ready = false;
            // DateTime ticks are 100 ns, so Exposure * 10000 turns milliseconds into ticks; 60 ms
            // is 600,000 ticks. The status stays ACQUIRING, so once this is true it keeps
            // returning true until StopCapture or a new StartCapture.
            if (StatusCode == ACQUIRING)
                if (DateTime.Now.Ticks >= _exposureStartTime.Ticks + _camParam.Exposure * 10000)
                    ready = true;
            return ready;
        }

        public override Boolean GetImage(out int imageHeight, out int imageWidth, out byte[] imageBytes)
        {
            int moveX, moveY, i;
            byte[] blanker;
            // A zero-filled row of _imageWidth * 3 bytes; copying from it paints black wherever
            // the shift leaves no source pixels.
            blanker = new byte[_imageWidth * 3];

            imageHeight = _imageHeight;
            imageWidth = _imageWidth;

            // Assume that the reference image is the image with the XY position of 0,0 in the positioner.
            // Simulate a moved image for the current position of the positioner.
            G.GetPositioner().GetXY(out moveX, out moveY);
            // After negation, output row i shows source row i + Y. At positioner Y = 10, output
            // row 0 is source row 10, so the picture moves up as Y grows; one positioner unit is
            // one pixel.
            moveY = -moveY;

            // Return the reference image if the positioner is at 0,0.
            if (moveX == 0 && moveY == 0)
            {
                // AdjustImage gets this copy and never _simImageBytes, so whatever it does to the
                // buffer does not reach the reference.
                Array.Copy(_simImageBytes, _movedImageBytes, _movedImageBytes.Length);
                AdjustImage(_movedImageBytes, _camParam, true, true);
                imageBytes = _movedImageBytes;
                return true;
            }

            // Simulate a moved image.
            for (i = 0; i < _imageHeight; i++)
            {
                // Get the source Y position in the sim image.
                int y = i - moveY;
                // Rows whose source falls outside the picture turn black; at positioner Y = -300,
                // moveY is 300 and the top 300 rows are blank. For X, a positive moveX blanks the
                // first moveX pixels and shifts the row right. A negative moveX reads from pixel
                // -moveX and blanks the end: with width 640 and moveX = -100, 540 pixels come from
                // source pixel 100 and the last 100 are black.
                if (y < 0 || y >= _imageHeight)
                    // Blank out the line in the moved image.
                    Buffer.BlockCopy(blanker, 0, _movedImageBytes, i * _imageWidth * 3, _imageWidth * 3);
                else if (moveX < 0)
                {
                    // Copy the partial line from the simulated image to the moved image.
                    Buffer.BlockCopy(_simImageBytes, (y * _imageWidth - moveX) * 3, _movedImageBytes, i * _imageWidth * 3, (_imageWidth + moveX) * 3);
                    // Blank out partial line in the moved image.
                    Buffer.BlockCopy(blanker, 0, _movedImageBytes, (i * _imageWidth + _imageWidth + moveX) * 3, -moveX * 3);
                }
                else
                {
                    // Blank out partial line in the moved image.
                    Buffer.BlockCopy(blanker, 0, _movedImageBytes, i * _imageWidth * 3, moveX * 3);
                    // Copy the partial line from the simulated image to the moved image.
                    Buffer.BlockCopy(_simImageBytes, y * _imageWidth * 3, _movedImageBytes, (i * _imageWidth + moveX) * 3, (_imageWidth - moveX) * 3);
                }
            }
            // The settings are applied after the shift, so the black borders pass through
            // AdjustImage too.
            AdjustImage(_movedImageBytes, _camParam, true, true);
            imageBytes = _movedImageBytes;
            return true;
        }
    }
}
