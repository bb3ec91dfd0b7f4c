/*
 * Records a sequence of 24-bit RGB frames into an AVI file through the Video for Windows functions
 * in avifil32.dll. StartRecording sizes a shared unmanaged frame buffer from the width and height,
 * opens the file and creates a video stream. When the width is 400 or more, it wraps that stream
 * in an MSVC compressed stream. AddToRecording copies each frame into the buffer with its rows
 * reversed and writes it at the next stream position, and StopRecording releases everything. All
 * state lives in static fields, so only one recording can be in progress at a time, and calls must
 * run Start, then any number of Add, then Stop.
 */
using System;
using System.Runtime.InteropServices;

namespace OpticalMFP
{
	public class AviFile
	{
		// Access modes.
		public const int OF_SHARE_DENY_WRITE  = 0x00000020;  /* Deny write access to other processes. Cannot combine this flag with 
		                                                       OF_SHARE_COMPAT, OF_SHARE_DENY_NONE, or OF_SHARE_EXCLUSIVE. */  
		public const int OF_WRITE             = 0x00000001;  /*  request write access. Cannot combine this flag with OF_READWRITE. */  
		public const int OF_READWRITE         = 0x00000002;  /* request read and write access. Cannot combine this flag with 
		                                                       OF_WRITE. */
		public const int OF_CREATE            = 0x00001000;  /* create a new file. If the file exists, it is truncated to zero 
		                                                       length.*/

        public const int BMP_MAGIC_COOKIE = 19778;

   		public const int AVICOMPRESSF_INTERLEAVE =   0x00000001;  // interleave
   		public const int AVICOMPRESSF_DATARATE =     0x00000002;  // use a data rate
   		public const int AVICOMPRESSF_KEYFRAMES =    0x00000004;  // use a keyframe rate
   		public const int AVICOMPRESSF_VALID =        0x00000008;  // has valid data?
        public const int AVIIF_KEYFRAME =            0x00000010;  // this frame is a key frame
		public const uint ICMF_CHOOSE_KEYFRAME =      0x00000001;  // show KeyFrame Every box
		public const uint ICMF_CHOOSE_DATARATE =      0x00000002;  // show DataRate box
		public const uint ICMF_CHOOSE_PREVIEW =       0x00000004;  // allow expanded preview 

        public static int RGBQUAD_SIZE = Marshal.SizeOf(typeof(RGBQUAD));
        public static int PALETTE_SIZE = 1024; // RGBQUAD_SIZE * 256

		[ DllImport("avifil32.dll") ] private static extern void AVIFileInit();
		[ DllImport("avifil32.dll") ] private static extern int AVIFileOpen(ref int ppfile, String szFile, int uMode, int pclsidHandler);
		[ DllImport("avifil32.dll") ] private static extern int AVIFileGetStream(int pfile, out int ppavi, int fccType, int lParam);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamStart(int pavi);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamLength(int pavi);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamInfo(int pAVIStream, ref AVISTREAMINFO psi, int lSize);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamGetFrameOpen(System.IntPtr pAVIStream, ref BITMAPINFOHEADER bih);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamGetFrame(int pGetFrameObj, int lPos);
		[ DllImport("avifil32.dll") ] private static extern int AVIFileCreateStream(int pfile, out int ppavi, ref AVISTREAMINFO ptr_streaminfo);
		[ DllImport("avifil32.dll") ] private static extern int CreateEditableStream(ref System.IntPtr ppsEditable, System.IntPtr psSource);
		[ DllImport("avifil32.dll") ] private static extern int EditStreamCut(System.IntPtr pStream, ref int plStart, ref int plLength, ref System.IntPtr ppResult);
		[ DllImport("avifil32.dll") ] private static extern int EditStreamCopy(System.IntPtr pStream, ref int plStart, ref int plLength, ref System.IntPtr ppResult);
		[ DllImport("avifil32.dll") ] private static extern int EditStreamPaste(System.IntPtr pStream, ref int plPos, ref int plLength, System.IntPtr pstream, int lStart, int lLength);
		[ DllImport("avifil32.dll") ] private static extern int EditStreamSetInfo(System.IntPtr pStream, ref AVISTREAMINFO lpInfo, int cbInfo);
		[ DllImport("avifil32.dll") ] private static extern int AVIMakeFileFromStreams(ref System.IntPtr ppfile, int nStreams, ref System.IntPtr papStreams);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamSetFormat(int aviStream, int lPos, ref BITMAPINFOHEADER lpFormat, int cbFormat);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamSetFormat(int aviStream, int lPos, ref PCMWAVEFORMAT lpFormat, int cbFormat);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamReadFormat(int aviStream, int lPos, ref BITMAPINFOHEADER lpFormat, ref int cbFormat);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamReadFormat(int lPos, int aviStream, int empty, ref int cbFormat);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamReadFormat(int aviStream, int lPos, ref PCMWAVEFORMAT lpFormat, ref int cbFormat);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamWrite(int aviStream, int lStart, int lSamples, System.IntPtr lpBuffer, int cbBuffer, int dwFlags, ref int plSampWritten, ref int plBytesWritten);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamGetFrameClose(int pGetFrameObj);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamRelease(int aviStream);
		[ DllImport("avifil32.dll") ] private static extern int AVIFileRelease(int pfile);
		[ DllImport("avifil32.dll") ] private static extern void AVIFileExit();
		/// <summary>
		/// The compressed stream takes frames written to it, encodes them with the codec named in
		/// AVICOMPRESSOPTIONS and stores the result in the wrapped stream. StartRecording passes 0
		/// as the last argument.
		/// </summary>
		[ DllImport("avifil32.dll") ] private static extern int AVIMakeCompressedStream(out int aviCompressedStream, int aviStream, ref AVICOMPRESSOPTIONS ao, int dummy);
		/// <summary>
		/// AVICOMPRESSOPTIONS_CLASS is a class, so passing it by ref marshals a pointer to a
		/// pointer, the shape this function takes for its array of option pointers.
		/// </summary>
		[ DllImport("avifil32.dll") ] private static extern bool AVISaveOptions(System.IntPtr hwnd, UInt32 uiFlags, int nStreams, ref System.IntPtr ppavi, ref AVICOMPRESSOPTIONS_CLASS plpOptions);
		[ DllImport("avifil32.dll") ] private static extern long AVISaveOptionsFree(int nStreams, ref AVICOMPRESSOPTIONS_CLASS plpOptions);
		[ DllImport("avifil32.dll") ] private static extern int AVIFileInfo(int pfile, ref AVIFILEINFO pfi, int lSize);
		[ DllImport("winmm.dll", EntryPoint = "mmioStringToFOURCCA") ] private static extern int mmioStringToFOURCC(string sz, int uFlags);
		[ DllImport("avifil32.dll") ] private static extern int AVIStreamRead(int pavi, int lStart, int lSamples, System.IntPtr lpBuffer, int cbBuffer, ref int plBytes, ref int plSamples);
		[ DllImport("avifil32.dll") ] private static extern int AVISaveV(string szFile, short empty, short lpfnCallback, short nStreams, ref System.IntPtr ppavi, ref AVICOMPRESSOPTIONS_CLASS plpOptions);

        /// <summary>
        /// Each stream and codec code is four characters packed by mmioFOURCC, computed once when
        /// the class is first used.
        /// </summary>
        public static readonly int streamtypeVIDEO = mmioFOURCC('v', 'i', 'd', 's');
        public static readonly int streamtypeAUDIO = mmioFOURCC('a', 'u', 'd', 's');
        public static readonly int streamtypeMIDI = mmioFOURCC('m', 'i', 'd', 's');
        public static readonly int streamtypeTEXT = mmioFOURCC('t', 'x', 't', 's');
		public static readonly int compressionDIB = mmioFOURCC('D', 'I', 'B', ' ');
        public static readonly int compressionMSVC = mmioFOURCC('M', 'S', 'V', 'C');

        /// <summary>
        /// Pack=1 lays the fields out with no padding, and szFileType is marshaled inline as a
        /// fixed block of 64 elements.
        /// </summary>
        [ StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct AVIFILEINFO 
		{
			public int dwMaxBytesPerSecond; 
			public int dwFlags; 
			public int dwCaps; 
			public int dwStreams; 
			public int dwSuggestedBufferSize; 
			public int dwWidth; 
			public int dwHeight; 
			public int dwScale; 
			public int dwRate; 
			public int dwLength; 
			public int dwEditCount;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=64 )]			public char[] szFileType;
		};   

		/// <summary>
		/// StartRecording fills this header and passes it to AVIFileCreateStream. Fields it does
		/// not set, such as dwLength and rcFrame, go to the native call as zero. szName is
		/// marshaled inline as 64 16-bit units.
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct AVISTREAMINFO 
		{
			public int fccType;
			public int fccHandler;
			public int dwFlags;
			public int dwCaps;
			public short wPriority;
			public short wLanguage;
			public int dwScale;
			public int dwRate;
			public int dwStart;
			public int dwLength;
			public int dwInitialFrames;
			public int dwSuggestedBufferSize;
			public int dwQuality;
			public int dwSampleSize;
			public RECT rcFrame;
			public int dwEditCount;
			public int dwFormatChangeCount;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=64 )]			public ushort[] szName;
		};   

		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct RECT 
		{
			public uint left;
			public uint top;
			public uint right;
			public uint bottom;
		};   

		/// <summary>
		/// With Pack=1 this is 40 bytes (nine ints and two shorts). StartRecording stores that size
		/// in biSize and passes it as the format size.
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct BITMAPINFOHEADER 
		{
			public int biSize; 
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;	
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}; 

		public struct PCMWAVEFORMAT 
		{
			public short wFormatTag;
			public short nChannels;
			public int nSamplesPerSec;
			public int nAvgBytesPerSec;
			public short nBlockAlign;
			public short wBitsPerSample;
			public short cbSize;
		}; 

		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct AVICOMPRESSOPTIONS 
		{
			public uint fccType;
			public uint fccHandler;
			public uint dwKeyFrameEvery;
			public uint dwQuality;
			public uint dwBytesPerSecond;
			public uint dwFlags;
			public System.IntPtr lpFormat;
			public uint cbFormat;
			public System.IntPtr lpParms;
			public uint cbParms;
			public uint dwInterleaveEvery;
		};
		/// <summary>
		/// Has the same fields in the same order as AVICOMPRESSOPTIONS, but as a reference type, so
		/// AVISaveOptions, AVISaveOptionsFree and AVISaveV can take it by ref. ToStruct copies each
		/// field into the value form that AVIMakeCompressedStream takes. The IntPtr fields are
		/// copied as addresses, so both forms point at the same native memory.
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public class AVICOMPRESSOPTIONS_CLASS 
		{
			public uint fccType;
			public uint fccHandler;
			public uint dwKeyFrameEvery;
			public uint dwQuality;
			public uint dwBytesPerSecond;
			public uint dwFlags;
			public System.IntPtr lpFormat;
			public uint cbFormat;
			public System.IntPtr lpParms;
			public uint cbParms;
			public uint dwInterleaveEvery;
            public AVICOMPRESSOPTIONS ToStruct()
            {
                AVICOMPRESSOPTIONS ret = new AVICOMPRESSOPTIONS();
                ret.fccType = fccType;
                ret.fccHandler = fccHandler;
                ret.dwKeyFrameEvery = dwKeyFrameEvery;
                ret.dwQuality = dwQuality;
                ret.dwBytesPerSecond = dwBytesPerSecond;
                ret.dwFlags = dwFlags;
                ret.lpFormat = lpFormat;
                ret.cbFormat = cbFormat;
                ret.lpParms = lpParms;
                ret.cbParms = cbParms;
                ret.dwInterleaveEvery = dwInterleaveEvery;
                return ret;
            }
		};

		/// <summary>
		/// Pack=1 gives 14 bytes, with bfSize directly after the 2-byte bfType instead of aligned
		/// to 4.
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct BITMAPFILEHEADER 
		{
			public short bfType;
			public int bfSize;
			public short bfReserved1;
			public short bfReserved2;
			public int bfOffBits;
		};

		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct RGBQUAD 
		{
			public byte rgbBlue;
			public byte rgbGreen;
			public byte rgbRed;
			public byte rgbReserved;
		};

		/// <summary>
		/// The colour table is marshaled inline as 256 four-byte RGBQUAD entries after the 40-byte
		/// header, matching PALETTE_SIZE.
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, Pack=1) ]
		public struct BITMAPINFO 
		{
			public BITMAPINFOHEADER bmiHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public RGBQUAD[] bmiColors;
		};

		/// <summary>
		/// Packs the characters little-endian, with ch0 in the lowest byte and ch3 in the highest.
		/// The cast to byte keeps only the low 8 bits of each char.
		/// </summary>
		public static int mmioFOURCC(char ch0, char ch1, char ch2, char ch3)
		{
			return (byte)(ch0)|(byte)(ch1)<<8|(byte)(ch2)<<16|(byte)(ch3)<<24;
		}

        /// <summary>
        /// Frame geometry is set by StartRecording and read by AddToRecording and ReduceResolution.
        /// _bufferLength is the padded row size times _height.
        /// </summary>
        private static int _width;
        private static int _height;
        private static int _bufferLength;

		/// <summary>
		/// These are native handles, and zero means none is open, which StopRecording tests before
		/// releasing each one. _hCompressedStream stays zero when the width is under 400.
		/// </summary>
		private static int _hFile = 0;
		private static int _hStream = 0;
        private static int _hCompressedStream = 0;
        /// <summary>
        /// Holds the stream position of the next frame. StartRecording resets it to 0.
        /// </summary>
        private static int _framesWritten;
        private static bool _compressed;

        /// <summary>
        /// Unmanaged buffer of _bufferLength bytes that AddToRecording fills and AVIStreamWrite
        /// reads. It is freed by StopRecording or by the next StartRecording.
        /// </summary>
        private static System.IntPtr _pBuffer = System.IntPtr.Zero;

        public static bool StartRecording(string fileName, int width, int height, int frameIntervalMsecs)
        {
            int hr = 0;
            // An empty name or a zero dimension fails before any state changes. A null fileName
            // passes this test.
            if (fileName == "" || width == 0 || height == 0)
            {
                return false;
            }
            _width = width;
            _height = height;

            // Frames narrower than 400 pixels are stored uncompressed, and wider ones go through
            // the MSVC codec.
            _compressed = true;
            if (_width < 400)
            {
                _compressed = false;
            }

            // Each DIB row is padded to a multiple of 4 bytes. Width 401 gives 1203 bytes, 1203 %
            // 4 = 3, so 1 byte is added for 1204; width 400 gives 1200 and needs none.
            int bytesPerRow = _width * 3;
            if ((bytesPerRow % 4) > 0)
            {
                bytesPerRow += (4 - (bytesPerRow % 4));
            }

            // Example: 401 x 300 gives 1204 * 300 = 361200 bytes per frame.
            _bufferLength = bytesPerRow * _height;

            // A buffer left by a recording that was not stopped is freed first.
            if (_pBuffer != System.IntPtr.Zero) Marshal.FreeHGlobal(_pBuffer);
            _pBuffer = Marshal.AllocHGlobal(_bufferLength);

            _framesWritten = 0;

            AviFile.AVIFileInit();
            // OF_CREATE together with OF_WRITE creates the file and opens it for writing, and the
            // handle lands in _hFile.
            hr = AviFile.AVIFileOpen(ref _hFile, fileName, AviFile.OF_CREATE | AviFile.OF_WRITE, 0);

            // Only fccType, fccHandler, dwRate and dwScale are set, and fccHandler stays 0 for
            // uncompressed output.
            AviFile.AVISTREAMINFO strHdr = new AviFile.AVISTREAMINFO();
            strHdr.fccType = AviFile.streamtypeVIDEO;
            if (_compressed)
            {
                strHdr.fccHandler = AviFile.compressionMSVC;
            }
            // Frame rate is dwRate / dwScale = 1000 / frameIntervalMsecs, so 100 ms gives 10
            // frames per second and 2000 ms one frame every 2 seconds. An interval of 0 keeps
            // every frame, so it plays at 10 frames per second, the camera's cap.
            strHdr.dwRate = 1000;
            strHdr.dwScale = (frameIntervalMsecs > 0) ? frameIntervalMsecs : 100;

            hr = AviFile.AVIFileCreateStream(_hFile, out _hStream, ref strHdr);

            // In both branches the format describes the uncompressed input frames: 24 bits per
            // pixel and biCompression 0 for plain RGB. The positive biHeight means bottom-up row
            // order, which is why AddToRecording reverses the rows. biSizeImage may stay 0 for
            // uncompressed RGB.
            AviFile.BITMAPINFOHEADER bi = new AviFile.BITMAPINFOHEADER();
            bi.biSize = Marshal.SizeOf(bi);
            bi.biBitCount = 24;
            bi.biPlanes = 1;
            bi.biCompression = 0;
            bi.biHeight = _height;
            bi.biWidth = _width;
            bi.biSizeImage = 0;
            if (_compressed)
            {
                // Quality is on the 0 to 10000 scale, and narrower frames get higher quality.
                // Width 640 gives 10000, 900 gives 7500, and 1280 keeps 5000. The second test
                // overrides the first, so the order of the two ifs matters.
                AviFile.AVICOMPRESSOPTIONS opts = new AviFile.AVICOMPRESSOPTIONS();
                opts.fccType = (uint)AviFile.streamtypeVIDEO;
                opts.fccHandler = (uint)AviFile.compressionMSVC;
                opts.dwQuality = 5000;
                if (_width < 1000)
                    opts.dwQuality = 7500;
                if (_width < 800)
                    opts.dwQuality = 10000;

                // Frames written to the compressed stream are encoded into _hStream. Its format is
                // set to bi, the uncompressed input, not the encoded output.
                hr = AviFile.AVIMakeCompressedStream(out _hCompressedStream, _hStream, ref opts, 0);
                hr = AviFile.AVIStreamSetFormat(_hCompressedStream, 0, ref bi, Marshal.SizeOf(bi));
            }
            else
            {
                hr = AviFile.AVIStreamSetFormat(_hStream, 0, ref bi, Marshal.SizeOf(bi));
            }

            // The result reflects only the final AVIStreamSetFormat call, since each earlier hr is
            // overwritten.
            return (hr == 0);
        }

        /// <summary>
        /// Copies one frame into the shared buffer and appends it at position _framesWritten. It
        /// needs a prior StartRecording, because it uses _pBuffer and the geometry fields. The
        /// position advances even when the write fails.
        /// </summary>
        public static bool AddToRecording(byte[] imageBytes)
        {
            int hr = 0;

            int imageSize;
            int bytesPerRow;
            int imageWidth;
            int unusedBuf = 0;

            // At most _bufferLength bytes of the image are placed in the buffer.
            imageSize = Math.Min(imageBytes.Length, _bufferLength);

            // imageWidth is the byte length of one source row, taken from the array length. For
            // example, 361200 bytes over 300 rows gives 1204.
            imageWidth = imageBytes.Length / _height;
            
            bytesPerRow = 0;
            while (bytesPerRow < imageSize)
            {
                // Source rows are placed in reverse order. With 2 rows of 6 bytes, row 0 (offset
                // 0) lands at 12 - 6 - 0 = 6 and row 1 (offset 6) lands at 0, which flips the
                // image vertically to match the positive biHeight.
                Marshal.Copy(imageBytes, bytesPerRow, _pBuffer + imageSize - imageWidth - bytesPerRow, imageWidth);
                bytesPerRow += imageWidth;
            }

            if (_compressed)
            {
                // Compressed frames are written with no flags, while uncompressed frames are each
                // marked AVIIF_KEYFRAME. Both output counters go to the same discarded variable.
                hr = AviFile.AVIStreamWrite(_hCompressedStream, _framesWritten, 1, _pBuffer,
                    _bufferLength, 0, ref unusedBuf, ref unusedBuf);
            }
            else
            {
                hr = AviFile.AVIStreamWrite(_hStream, _framesWritten, 1, _pBuffer,
                    _bufferLength, AviFile.AVIIF_KEYFRAME, ref unusedBuf, ref unusedBuf);
            }
            _framesWritten++;

            return (hr == 0);
        }

        /// <summary>
        /// Releases in reverse order of creation: the compressed stream wraps _hStream, so it goes
        /// first, and the file goes last, then the frame buffer. Handles are zeroed, so a second
        /// call does nothing. AVIFileExit runs only when a file was open, which balances
        /// AVIFileInit.
        /// </summary>
        public static bool StopRecording()
        {
            if (_hCompressedStream != 0)
            {
                AviFile.AVIStreamRelease(_hCompressedStream);
                _hCompressedStream = 0;
            }

            if (_hStream != 0)
            {
                AviFile.AVIStreamRelease(_hStream);
                _hStream = 0;
            }

            if (_hFile != 0)
            {
                AviFile.AVIFileRelease(_hFile);
                AviFile.AVIFileExit();
                _hFile = 0;
            }

            if (_pBuffer != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pBuffer);
                _pBuffer = System.IntPtr.Zero;
            }

            // Returns true in every case, whether or not anything was open.
            return true;
        }

        /// <summary>
        /// Averages each binFactor x binFactor block of a 24-bit image, per colour channel, into
        /// one pixel of a _width x _height frame with the padded row stride. The input must have
        /// _height * binFactor rows, and its row length comes from its array length. With binFactor
        /// 2, four bytes are summed and divided by 4 with truncation, so 10, 11, 12 and 13 give 46
        /// / 4 = 11. Padding bytes at row ends stay zero.
        /// </summary>
        private static byte[] ReduceResolution(byte[] imageIn, int binFactor)
        {
            byte[] imageOut = new byte[_bufferLength];
            int bytesPerRow, bytesPerRowOut;

            bytesPerRow = imageIn.Length / (_height * binFactor);
            bytesPerRowOut = _bufferLength / _height;

            for (int i = 0; i < _height; i++)
            {
                for (int j = 0; j < _width; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int value = 0;
                        for (int m = 0; m < binFactor; m++)
                        {
                            for (int n = 0; n < binFactor; n++)
                            {
                                value += imageIn[(i * binFactor + m) * bytesPerRow +
                                    (j * binFactor + n) * 3 + k];
                            }
                        }
                        value /= (binFactor * binFactor);
                        imageOut[i * bytesPerRowOut + j * 3 + k] = (byte)value;
                    }
                }
            }

            return imageOut;
        }

    }
}
