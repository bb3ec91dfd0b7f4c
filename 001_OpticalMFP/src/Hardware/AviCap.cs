/*
 * Drives a Video for Windows capture window through avicap32 and window messages, and hands frames
 * out as 24-bit BGR bytes. CreateCaptureWindow must run first, because every later call sends to
 * the handle it stores. Init then connects the driver, asks for a frame size, reads back the size
 * actually in effect, and sizes both buffers from it. CaptureFrame asks the driver for one frame;
 * it arrives in capVideoStreamCallback, which copies it into the raw UYVY buffer and sets a ready
 * flag. GetImageData converts that buffer to BGR with the colour offsets from SetRGB and clears
 * the flag. All state is static, so every caller shares one capture window and one pair of
 * buffers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;

namespace OpticalMFP.Hardware
{
    public static class AviCap
    {
        /// <summary>
        /// Sequential layout makes the fields marshal in declaration order into the bitmap header
        /// that is exchanged with WM_CAP_GET_VIDEOFORMAT and WM_CAP_SET_VIDEOFORMAT. Only biSize,
        /// biWidth and biHeight are read or changed here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct BITMAPINFOHEADER
        {
            public UInt32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public UInt16 biPlanes;
            public UInt16 biBitCount;
            public UInt32 biCompression;
            public UInt32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public UInt32 biClrUsed;
            public UInt32 biClrImportant;

            /// <summary>
            /// Must run before the header is sent. biSize tells the driver how large the structure
            /// is and is also passed as the wParam size; for these eleven fields it comes to 40
            /// bytes.
            /// </summary>
            public void Init()
            {
                biSize = (uint)Marshal.SizeOf(this);
            }
        }

        /// <summary>
        /// Mirrors the per-frame header that the driver passes to the callback by reference; the
        /// callback reads only lpData and dwBufferLength.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct VIDEOHDR
        {
            public IntPtr lpData;                          // address of locked data block 
            public UInt32 dwBufferLength;                  // length of data buffer 
            public UInt32 dwBytesUsed;                     // bytes actually used 
            public UInt32 dwTimeCaptured;                  // milliseconds from start of stream 
            public IntPtr dwUser;                          // for client's use 
            public UInt32 dwFlags;                         // assorted flags (see defines) 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public UIntPtr[] dwReserved;
        }

        /// <summary>
        /// As a C# struct this is sequential by default, and each bool marshals as a 4-byte Win32
        /// BOOL. The trailing comments give each field's default value, and the struct is only
        /// reachable through the matching SendMessage overload.
        /// </summary>
        struct CAPTUREPARMS
        {  	/* Defaults	*/
            public uint dwRequestMicroSecPerFrame; /*	33333	*/
            public bool fMakeUserHitOKToCapture;	/*	FALSE	*/
            public uint wPercentDropForError;		/*	10	*/
            public bool fYield;			/*	FALSE	*/
            public uint dwIndexSize;		/*	0	*/
            public uint wChunkGranularity;	/*	0	*/
            public bool fUsingDOSMemory;	/*	FALSE	*/
            public uint wNumVideoRequested;	/*	10	*/
            public bool fCaptureAudio;	/*	FALSE	*/
            public uint wNumAudioRequested;	/*	4	*/
            public uint vKeyAbort;		/*	VK_ESCAPE	*/
            public bool fAbortLeftMouse;	/*	TRUE	*/
            public bool fAbortRightMouse;	/*	TRUE	*/
            public bool fLimitEnabled;	/*	FALSE	*/
            public uint wTimeLimit;		/*	0		*/
            public bool fMCIControl;		/*	FALSE	*/
            public bool fStepMCIDevice;	/*	FALSE	*/
            public uint dwMCIStartTime;	/*	0	*/
            public uint dwMCIStopTime;		/*	0	*/
            public bool fStepCaptureAt2x;	/*	FALSE	*/
            public uint wStepCaptureAverageFrames;/*	5	*/
            public uint dwAudioBufferSize;	/*	0	*/
            public bool fDisableWriteCache;	/* FALSE */
            public uint AVStreamMaster;    /* AVSTREAMMASTER_AUDIO	*/
        }

        /// <summary>
        /// StdCall matches the convention the capture driver uses for callbacks; Init registers an
        /// instance of this type as the frame callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate IntPtr CapVideoStreamCallbackType(UIntPtr hWnd, ref VIDEOHDR lpVHdr);

        /// <summary>
        /// Capture messages are offsets from WM_USER (0x400), so WM_CAP_DRIVER_CONNECT is 0x400 +
        /// 10 = 0x40A and WM_CAP_GRAB_FRAME is 0x400 + 60 = 0x43C.
        /// </summary>
        const int WM_USER = 0x400;
        const uint WM_CAP_START = WM_USER;
        const uint WM_CAP_SET_CALLBACK_FRAME = (WM_CAP_START + 5);
        const uint WM_CAP_SET_CALLBACK_VIDEOSTREAM = (WM_CAP_START + 6);
        const uint WM_CAP_DRIVER_CONNECT = (WM_CAP_START + 10);
        const uint WM_CAP_DRIVER_DISCONNECT = (WM_CAP_START + 11);
        const uint WM_CAP_FILE_SAVEDIB = (WM_CAP_START + 25);
        const uint WM_CAP_EDIT_COPY = (WM_CAP_START + 30);
        const uint WM_CAP_DLG_VIDEOFORMAT = (WM_CAP_START + 41);
        const uint WM_CAP_DLG_VIDEOSOURCE = (WM_CAP_START + 42);
        const uint WM_CAP_DLG_VIDEODISPLAY = (WM_CAP_START + 43);
        const uint WM_CAP_GET_VIDEOFORMAT = (WM_CAP_START + 44);
        const uint WM_CAP_SET_VIDEOFORMAT = (WM_CAP_START + 45);
        const uint WM_CAP_DLG_VIDEOCOMPRESSION = (WM_CAP_START + 46);
        const uint WM_CAP_SET_PREVIEW = (WM_CAP_START + 50);
        const uint WM_CAP_SET_PREVIEWRATE = (WM_CAP_START + 52);
        const uint WM_CAP_GRAB_FRAME = (WM_CAP_START + 60);
        const uint WM_CAP_SEQUENCE = (WM_CAP_START + 62);
        const uint WM_CAP_SEQUENCE_NOFILE = (WM_CAP_START + 63);
        const uint WM_CAP_SET_SEQUENCE_SETUP = (WM_CAP_START + 64);
        const uint WM_CAP_GET_SEQUENCE_SETUP = (WM_CAP_START + 65);
        const uint WM_CAP_STOP = (WM_CAP_START + 68);
        const uint WM_CAP_ABORT = (WM_CAP_START + 69);
        const uint WM_CAP_SINGLE_FRAME_OPEN = (WM_CAP_START + 70);
        const uint WM_CAP_SINGLE_FRAME_CLOSE = (WM_CAP_START + 71);
        const uint WM_CAP_SINGLE_FRAME = (WM_CAP_START + 72);
        /// <summary>
        /// Keeps the delegate handed to native code in a static field so the garbage collector
        /// cannot reclaim it while the driver still holds its function pointer. Init replaces it on
        /// each call.
        /// </summary>
        static CapVideoStreamCallbackType _capVideoStreamCallbackDelegate;

        /// <summary>
        /// The four SendMessage overloads differ only in how lParam is marshalled: a plain int, a
        /// header or parameter block by reference, or a delegate as a function pointer. The window
        /// handle is carried as an int.
        /// </summary>
        [DllImport("user32")]
        private static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
        [DllImport("user32")]
        private static extern int SendMessage(int hWnd, uint Msg, int wParam, ref BITMAPINFOHEADER lParam);
        [DllImport("user32")]
        private static extern int SendMessage(int hWnd, uint Msg, int wParam, ref CAPTUREPARMS lParam);
        [DllImport("user32")]
        private static extern int SendMessage(int hWnd, uint Msg, int wParam, CapVideoStreamCallbackType routine);
        /// <summary>
        /// ANSI entry point that creates the capture window and returns its handle, with 0 meaning
        /// no window was created.
        /// </summary>
        [DllImport("avicap32.dll")]
        private static extern int capCreateCaptureWindowA(string lpszWindowName,
        int dwStyle,
        int x,
        int y,
        int nWidth,
        int nHeight,
        int hwndParent,
        int nID);

        /// <summary>
        /// Video format last read from or sent to the driver; after Init it holds the size the
        /// driver actually accepted.
        /// </summary>
        static BITMAPINFOHEADER _bmInfo;

        /// <summary>
        /// Frame size read back from the driver in Init. It sizes both buffers and is what
        /// GetImageSize returns.
        /// </summary>
        static int _width;
        static int _height;
        /// <summary>
        /// Per-channel colour offsets where 50 is neutral; ConvertUYVYToRGB adds (value - 50) * 255
        /// / 100 to each channel.
        /// </summary>
        static int _red;
        static int _green;
        static int _blue;
        /// <summary>
        /// Capture window handle; 0 until CreateCaptureWindow succeeds.
        /// </summary>
        static int _hWnd;
        /// <summary>
        /// Raw UYVY frame filled by the callback, two bytes per pixel.
        /// </summary>
        static byte[] _imageData;
        /// <summary>
        /// Converted frame, three bytes per pixel in B, G, R order.
        /// </summary>
        static byte[] _imageDataRGB;
        /// <summary>
        /// True only after Init read back a positive width and height.
        /// </summary>
        static bool _connected;
        /// <summary>
        /// Set by the callback when a frame is copied in, and cleared by GetImageData.
        /// </summary>
        static bool _newImageReceived;

        public static void CreateCaptureWindow()
        {
            // Creates the window only once; later calls keep the existing handle.
            if (_hWnd == 0)
            {
                // A 350 by 350 window at the origin, with no style flags and no parent.
                _hWnd = capCreateCaptureWindowA("AviCapture",
                    0,
                    0,
                    0,
                    350,
                    350,
                    0,
                    0);
            }
        }

        public static void Init(int resolution)
        {
            // Cleared first so that a failed connect leaves the camera reported as disconnected.
            _connected = false;

            // A zero reply means the driver did not connect. The method then returns, leaving the
            // size and buffers from any earlier Init in place.
            if (SendMessage(_hWnd, WM_CAP_DRIVER_CONNECT, 0, 0) == 0) return;;
            // Reads the current format into a fresh header so that only width and height change
            // below; fields such as bit count stay as the driver set them.
            _bmInfo = new BITMAPINFOHEADER();
            _bmInfo.Init();
            SendMessage(_hWnd, WM_CAP_GET_VIDEOFORMAT, (int)_bmInfo.biSize, ref _bmInfo);

            // Maps resolution codes 1 to 8 to fixed sizes; for example, 2 gives 3840 x 2160 and 5
            // gives 640 x 480. Any other value, including 0, falls back to 1280 x 720.
            if (resolution == 1)
            {
                _bmInfo.biWidth = 1920;
                _bmInfo.biHeight = 1080;
            }
            else if (resolution == 2)
            {
                _bmInfo.biWidth = 3840;
                _bmInfo.biHeight = 2160;
            }
            else if (resolution == 3)
            {
                _bmInfo.biWidth = 4208;
                _bmInfo.biHeight = 3120;
            }
            else if (resolution == 4)
            {
                _bmInfo.biWidth = 4096;
                _bmInfo.biHeight = 2160;
            }
            else if (resolution == 5)
            {
                _bmInfo.biWidth = 640;
                _bmInfo.biHeight = 480;
            }
            else if (resolution == 6)
            {
                _bmInfo.biWidth = 1280;
                _bmInfo.biHeight = 960;
            }
            else if (resolution == 7)
            {
                _bmInfo.biWidth = 1920;
                _bmInfo.biHeight = 1440;
            }
            else if (resolution == 8)
            {
                _bmInfo.biWidth = 2880;
                _bmInfo.biHeight = 2160;
            }
            else
            {
                _bmInfo.biWidth = 1280;
                _bmInfo.biHeight = 720;
            }

            // Sends the requested size, then disconnects and reconnects the driver before
            // registering the callback. The driver may use a different size, which the re-read
            // below picks up.
            SendMessage(_hWnd, WM_CAP_SET_VIDEOFORMAT, (int)_bmInfo.biSize, ref _bmInfo);
            SendMessage(_hWnd, WM_CAP_DRIVER_DISCONNECT, 0, 0);
            SendMessage(_hWnd, WM_CAP_DRIVER_CONNECT, 0, 0);
            _capVideoStreamCallbackDelegate = new CapVideoStreamCallbackType(capVideoStreamCallback);
            // Registers the delegate as the frame callback, so frames grabbed by WM_CAP_GRAB_FRAME
            // are delivered to capVideoStreamCallback.
            SendMessage(_hWnd, WM_CAP_SET_CALLBACK_FRAME, 0, _capVideoStreamCallbackDelegate);
            // Re-reads the format so that _width and _height reflect what the driver is using
            // rather than what was asked for.
            SendMessage(_hWnd, WM_CAP_GET_VIDEOFORMAT, (int)_bmInfo.biSize, ref _bmInfo);
            _width = _bmInfo.biWidth;
            _height = _bmInfo.biHeight;
            // UYVY packs two pixels into four bytes, so the raw buffer is width * height * 2 bytes
            // and the BGR buffer width * height * 3. At 1280 x 720 that is 1,843,200 and 2,764,800
            // bytes.
            _imageData = new byte[_width * _height * 2];
            _imageDataRGB = new byte[_width * _height * 3];
            _connected = (_width > 0 && _height > 0);
            // Resets all colour offsets to neutral, discarding any earlier SetRGB.
            _red = 50;
            _green = 50;
            _blue = 50;
        }

        public static void DeInit()
        {
            // Disconnects the driver but keeps the window handle and buffers, so Init can connect
            // on the same window again.
            SendMessage(_hWnd, WM_CAP_DRIVER_DISCONNECT, 0, 0);
        }

        public static bool SetExposure(int mSecs)
        {
            // Exposure is not adjustable through this path; the call always reports failure.
            return false;
        }

        public static void SetRGB(int red, int green, int blue)
        {
            // Takes effect on the next GetImageData. Values are not range-checked; a large offset
            // such as 100 adds 127 and then saturates at the 0 to 255 clamp.
            _red = red;
            _green = green;
            _blue = blue;
        }

        public static bool IsCameraConnected()
        {
            return _connected;
        }

        public static bool IsNextImageReady()
        {
            return _newImageReceived;
        }

        public static void GetImageSize(out int width, out int height)
        {
            width = _width;
            height = _height;
        }

        public static void CaptureFrame()
        {
            // Asks the driver for one frame; its data reaches capVideoStreamCallback, which sets
            // the ready flag.
            SendMessage(_hWnd, WM_CAP_GRAB_FRAME, 0, 0);
        }

        static IntPtr capVideoStreamCallback(UIntPtr hWnd, ref VIDEOHDR lpVHdr)
        {
            // Copies at most the size of _imageData, so a larger driver buffer is truncated, while
            // a smaller one leaves the tail of the previous frame in place.
            int bytesToCopy = Math.Min(_imageData.Length, (int)lpVHdr.dwBufferLength);
            Marshal.Copy(lpVHdr.lpData, _imageData, 0, bytesToCopy);
            _newImageReceived = true;
            return IntPtr.Zero;
        }

        public static byte[] GetImageData()
        {
            // Converts whatever raw data is present, whether or not a new frame arrived, then
            // clears the ready flag. The returned array is the shared buffer, which the next call
            // overwrites.
            ConvertUYVYToRGB();
            _newImageReceived = false;
            return _imageDataRGB;
        }

        /// <summary>
        /// Each Show...Dlg method sends a message asking the capture driver to show its own
        /// settings dialog for this window.
        /// </summary>
        public static void ShowVideoFormatDlg()
        {
            SendMessage(_hWnd, WM_CAP_DLG_VIDEOFORMAT, 0, 0);
        }

        public static void ShowVideoSourceDlg()
        {
            SendMessage(_hWnd, WM_CAP_DLG_VIDEOSOURCE, 0, 0);
        }

        public static void ShowVideoDisplayDlg()
        {
            SendMessage(_hWnd, WM_CAP_DLG_VIDEODISPLAY, 0, 0);
        }

        public static void ShowVideoCompressionDlg()
        {
            SendMessage(_hWnd, WM_CAP_DLG_VIDEOCOMPRESSION, 0, 0);
        }

        /// <summary>
        /// Converts packed UYVY, laid out as U, Y0, V, Y1 in each four bytes, into two BGR pixels
        /// per step. It uses integer BT.601 coefficients scaled by 256, with 128 added for
        /// rounding. The loop is bounded by the BGR buffer, so j ends at width * height * 2, the
        /// end of the raw buffer.
        /// </summary>
        private static void ConvertUYVYToRGB()
        {
            int i;
            int j = 0;

            for (i = 0; i < _imageDataRGB.Length; i += 6)
            {
                int y1, u, y2, v;
                int R1, B1, G1;
                int R2, B2, G2;
                // Luma is offset by 16 and chroma by 128; both pixels of the pair share u and v
                // but keep their own y.
                y1 = _imageData[j + 1] - 16;
                u = _imageData[j + 0] - 128;
                y2 = _imageData[j + 3] - 16;
                v = _imageData[j + 2] - 128;

                // Example: Y = 235 with U = V = 128 gives y1 = 219 and u = v = 0, so R1 = (298 *
                // 219 + 128) / 256 = 255. G1 and B1 come out the same, giving white.
                R1 = (298 * y1 + 409 * v + 128) / 256;
                G1 = (298 * y1 - 100 * u - 208 * v + 128) / 256;
                B1 = (298 * y1 + 516 * u + 128) / 256;

                // Applies the SetRGB offset: 50 adds 0, 100 adds 127, and 0 subtracts 127, because
                // integer division truncates toward zero.
                R1 = R1 + (_red - 50) * 255 / 100;
                G1 = G1 + (_green - 50) * 255 / 100;
                B1 = B1 + (_blue - 50) * 255 / 100;
                // Clamps to 0..255 before the byte cast, which would otherwise wrap values such as
                // 300 or -20.
                R1 = Math.Min(Math.Max(R1, 0), 255);
                G1 = Math.Min(Math.Max(G1, 0), 255);
                B1 = Math.Min(Math.Max(B1, 0), 255);

                // Stored as B, G, R, the byte order of a 24-bit Windows DIB.
                _imageDataRGB[i+0] = (byte)B1;
                _imageDataRGB[i+1] = (byte)G1;
                _imageDataRGB[i+2] = (byte)R1;

                R2 = (298 * y2 + 409 * v + 128) / 256;
                G2 = (298 * y2 - 100 * u - 208 * v + 128) / 256;
                B2 = (298 * y2 + 516 * u + 128) / 256;

                R2 = R2 + (_red - 50) * 255 / 100;
                G2 = G2 + (_green - 50) * 255 / 100;
                B2 = B2 + (_blue - 50) * 255 / 100;
                R2 = Math.Min(Math.Max(R2, 0), 255);
                G2 = Math.Min(Math.Max(G2, 0), 255);
                B2 = Math.Min(Math.Max(B2, 0), 255);

                _imageDataRGB[i + 3] = (byte)B2;
                _imageDataRGB[i + 4] = (byte)G2;
                _imageDataRGB[i + 5] = (byte)R2;

                // Advances one four-byte UYVY group for every six BGR bytes written.
                j = j + 4;
            }
        }
    }
}
