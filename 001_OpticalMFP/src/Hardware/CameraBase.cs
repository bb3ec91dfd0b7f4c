/*
 * Defines the common camera contract: status codes, a set of virtual operations that by default do
 * nothing and return true, and a shared routine that adjusts an image buffer in place. Subclasses
 * override the operations for their hardware and keep their state in StatusCode. They call
 * AdjustImage on the frames they return, which applies brightness, contrast and per-channel colour
 * offsets in software.
 */
namespace OpticalMFP.Hardware
{
    using System;

    /// <summary>
    /// CameraBase
    /// </summary>
    public class CameraBase
    {
        /// <summary>
        /// Status values stored in StatusCode and returned by GetStatus; subclasses map driver
        /// results onto them, and GetStatusString turns them into text.
        /// </summary>
        public const int IDLE          = 0;
        public const int ACQUIRING     = 1;
        public const int DRIVER_ERROR  = 2;
        public const int NO_CAMERA     = 3;
        public const int CAMERA_ERROR  = 4;
        protected static int Factor1 = 128;

        protected int StatusCode;


        public CameraBase()
        {
        }

        public virtual bool Init() { return true; }

        public virtual bool DeInit() { return true; }

        public virtual bool GetStatus( out int status ) { status = 0; return true; }

        public virtual bool GetStatusString( out string statusString ) { statusString = ""; return true; }

        public virtual bool SetParams( CameraParameters camParam ) { return true; }

        public virtual bool GetParams( ref CameraParameters camParam ) { return true; }

        public virtual bool GetDefaultParams( ref CameraParameters camParam ) { return true; }

        public virtual bool StartCapture() { return true; }

        public virtual bool StopCapture() { return true; }

        public virtual bool Capture() { return true; }

        public virtual bool IsNextImageReady() { return true; }

        /// <summary>
        /// The default reports success but returns a null buffer and zero dimensions, so callers
        /// that reach it must check the buffer.
        /// </summary>
        public virtual bool GetImage( out int imageHeight, out int imageWidth, out byte[] imageBytes ) 
        { 
            imageHeight = 0; imageWidth = 0; imageBytes = null; return true; 
        }

        public virtual bool SaveImageToFile( byte[] imageBytes, string imageFileName ) { return true; }

        public virtual bool StartRecording( string fileName ) { return true; }

        public virtual bool AddToRecording( byte[] imageBytes ) { return true; }

        public virtual bool StopRecording() { return true; }

        /// <summary>
        /// Works on a packed 3-bytes-per-pixel buffer and changes it in place. First it samples the
        /// image for a mean luminance. Then, for every pixel, it adds a brightness offset, a
        /// contrast term proportional to the pixel's distance from that mean, and the offset for
        /// its colour channel, clamping each result to 0..255.
        /// </summary>
        protected static void AdjustImage( byte[] imageBytes, CameraParameters camParam, bool adjustLum, bool adjustColor )
        {
            if( !adjustLum && !adjustColor ) return;
            // At these neutral values every offset computes to zero and the contrast factor is
            // zero, so the pass would leave the bytes unchanged and is skipped.
            if( ( camParam.Brightness == 50 ) && ( camParam.Contrast == 0 ) && ( camParam.Red == 50 ) && 
                ( camParam.Green == 50 ) && ( camParam.Blue == 50 ) ) return;
            // At least one whole pixel is needed for the sampling loop.
            if( ( imageBytes == null ) || ( imageBytes.Length < 3 ) ) return;

            int lumAdjust = 0, redAdjust = 0, greenAdjust = 0, blueAdjust = 0;
            double lumFac = 0.0;
            if( adjustLum )
            {
                // Maps a 0..100 setting to an offset of -128..128; for example Brightness 75 gives
                // 75*256/100 - 128 = 64, and 50 gives 0.
                lumAdjust = camParam.Brightness * 256 / 100 - 128;
                // Contrast 0..100 becomes a multiplier of 0..16; Contrast 10 gives 1.6.
                lumFac =  camParam.Contrast * 16.0 / 100.0;
            }
            if( adjustColor )
            {
                redAdjust = camParam.Red * 256 / 100 - 128;
                greenAdjust = camParam.Green * 256 / 100 - 128;
                blueAdjust = camParam.Blue * 256 / 100 - 128;
            }

            // Calculate average lum value of image (assume 3 bytes per pixel).
            int meanLum = 0;
            // Sampling stride in bytes, at least 3 and rounded down to a multiple of 3 so each
            // sample starts on a pixel, which keeps the sample count near 10000. A 640x480 image
            // of 921600 bytes gives 921600/10000 = 92, rounded to 90, so 10240 pixels are sampled.
            int skip = Math.Max( imageBytes.Length / 10000 / 3 * 3, 3 );
            for( int i = 0; i < imageBytes.Length; i += skip )
            {
                // Pixel luminance is the average of the channel mean and the brightest channel;
                // the same measure is used per pixel below, so the two values are comparable.
                int meanPixelLum = ( ( imageBytes[i] + imageBytes[i + 1] + imageBytes[i + 2] ) / 3 ); 
                int maxPixelLum = Math.Max( Math.Max( imageBytes[i], imageBytes[i + 1] ), imageBytes[i + 2] );
                meanLum += ( meanPixelLum + maxPixelLum ) / 2;
            }
            // Divides by the number of samples; in the example above 921600 / 90 = 10240.
            meanLum /= imageBytes.Length / skip;
            // Normalise mean lum.
            meanLum = Math.Min( Math.Max( meanLum, 0 ), 255 );

            // Adjust lum in every pixel
            for( int i = 0; i < imageBytes.Length; i += 3 )
            {
                // Luminance is computed from the pixel's original bytes before any channel is
                // rewritten, so all three channels get the same contrast term.
                int meanPixelLum = ( ( imageBytes[i] + imageBytes[i + 1] + imageBytes[i + 2] ) / 3 ); 
                int maxPixelLum = Math.Max( Math.Max( imageBytes[i], imageBytes[i + 1] ), imageBytes[i + 2] );
                int pixelLum = ( meanPixelLum + maxPixelLum ) / 2;

                // Offset 0 takes the blue adjustment and offset 2 the red one, so the buffer is in
                // blue-green-red order. With pixelLum 150, meanLum 100 and lumFac 1.6 the contrast
                // term adds (150 - 100) * 1.6 = 80, and a pixel below the mean is darkened by the
                // same rule.
                int adjustedPixel = imageBytes[i] + lumAdjust + (int)( ( pixelLum - meanLum ) * lumFac ) + blueAdjust;
                adjustedPixel = Math.Min( Math.Max( adjustedPixel, 0 ), 255 );
                imageBytes[i] = (byte) adjustedPixel;

                adjustedPixel = imageBytes[i + 1] + lumAdjust + (int)( ( pixelLum - meanLum ) * lumFac ) + greenAdjust;
                adjustedPixel = Math.Min( Math.Max( adjustedPixel, 0 ), 255 );
                imageBytes[i + 1] = (byte) adjustedPixel;

                adjustedPixel = imageBytes[i + 2] + lumAdjust + (int)( ( pixelLum - meanLum ) * lumFac ) + redAdjust;
                adjustedPixel = Math.Min( Math.Max( adjustedPixel, 0 ), 255 );
                imageBytes[i + 2] = (byte) adjustedPixel;
            }
        }
    }
}
