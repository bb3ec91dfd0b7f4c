/*
 * Shows camera frames handed in from outside in a WPF window, overlays a red crosshair with tick
 * marks, and offers a draggable magnifier lens at 2x, 4x or 8x. The Update methods store values in
 * fields and queue InvalidateVisual on the dispatcher, so the refresh runs on the window's thread.
 * OnRender then sets button states and texts, copies the newest frame into a WriteableBitmap,
 * redraws the crosshair and creates the lens on first use. Saving and recording stamp a status
 * line into a second copy of the frame, leaving the displayed bytes untouched. A window-procedure
 * hook answers two private messages, and closing is turned into minimizing unless ReallyClose was
 * called.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace OpticalMFP
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Private message numbers handled by WndProc: WM_USER (0x0400) plus 1 and plus 2, which
        /// lie in the range Windows reserves for application-defined messages.
        /// </summary>
        private const int WmShowPositioner = 0x0401;
        private const int WmMovePositioner = 0x0402;

        /// <summary>
        /// Only the values 0 and 2 are ever tested. At 0 Acquire starts the camera; at 2 it stops
        /// it, and Save and Record become enabled. Any other value leaves both Acquire branches
        /// inert.
        /// </summary>
        private int _executionState;
        private string _statusString;
        private string _capsule;
        private bool _dialogInitialized;
        private bool _cameraOk;
        private bool _positionerOk;
        private bool _lampShutterOk;
        /// <summary>
        /// While the lens is being dragged, OnRender skips DisplayImage, so the frame stays still
        /// under the lens.
        /// </summary>
        private bool _magGrabbed;
        /// <summary>
        /// Set by UpdateImage and cleared just before a new camera start, so SaveImage can poll it
        /// for a fresh frame.
        /// </summary>
        private bool _imageCaptured;
        private bool _tempRedirected;
        private bool _reallyClose;
        private bool _gridlinesOn;
        /// <summary>
        /// Lens centre in ImageCamera coordinates, the same space the mouse positions are read in.
        /// </summary>
        private double _magX;
        private double _magY;
        /// <summary>
        /// Mouse position at the last drag step, so each move shifts the lens by the delta only.
        /// </summary>
        private double _magGrabX;
        private double _magGrabY;
        /// <summary>
        /// ImageCamera size recorded by the last MoveMagnifier. MainWindow_SizeChanged uses it to
        /// rescale the lens centre.
        /// </summary>
        private double _imageCameraHeight;
        private double _imageCameraWidth;
        private double _temperature;
        private int _imageHeight;
        private int _imageWidth;
        /// <summary>
        /// 0 means the lens is off; the radio buttons set 2, 4 or 8.
        /// </summary>
        private int _magFactor;
        /// <summary>
        /// Reused across frames. It is reset to null when the frame length changes, so DisplayImage
        /// builds a new one with the new dimensions.
        /// </summary>
        private WriteableBitmap _bitmapSource;
        protected Canvas CanvasCrosshair;
        protected ScrollViewer ScrollViewerMag;
        protected Image ImageMag;
        protected Cursor CursorGrab;
        protected Cursor CursorGrabbed;
        /// <summary>
        /// Newest raw frame as 24-bit pixel rows. _imageBytesWithStatus is kept at the same length
        /// and receives a stamped copy.
        /// </summary>
        private byte[] _imageBytes = new byte[0];
        private byte[] _imageBytesWithStatus = new byte[0];

        public MainWindow(IntPtr mvWindowHandle)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Makes the native window behind the given handle the owner of this WPF window.
            helper.Owner = mvWindowHandle;
            InitializeComponent();
            // Both drag cursors are read from embedded resource bytes.
            CursorGrab = new Cursor(new MemoryStream(Properties.Resources.Grab));
            CursorGrabbed = new Cursor(new MemoryStream(Properties.Resources.Grabbed));
            _gridlinesOn = true;
            CheckboxGridlines.IsChecked = true;
            // Layout has not run yet, so every size is zero here. The call only creates and
            // attaches the canvas; OnRender draws it again once real sizes exist.
            DrawCrosshair();
            // The radio Checked handlers ignore events raised before this point, for example while
            // XAML applies initial IsChecked values.
            _dialogInitialized = true;
        }

        /// <summary>
        /// Stores which devices are usable and reads the capsule text and redirect flag.
        /// EnableControls applies the device flags on the next render.
        /// </summary>
        public void Initialize(bool cameraOk, bool positionerOk, bool lampShutterOk)
        {
            _cameraOk = cameraOk;
            _positionerOk = positionerOk;
            _lampShutterOk = lampShutterOk;
            G.GetChangeCapsuleDlg().GetCapsule(out _capsule);
            _tempRedirected = G.GetChangeCapsuleDlg().GetRedirected();
        }

        public void UpdateTemperature(double temperature)
        {
            _temperature = temperature;
            // BeginInvoke returns at once; the repaint and the temperature text follow on the
            // dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvalidateVisual));
        }

        /// <summary>
        /// If the camera is idle, starts it and clears _imageCaptured. It then waits for a frame
        /// and saves it under the name that G.GetNextFileName produces.
        /// </summary>
        public void SaveImage(string imageFileName)
        {
            if (_executionState == 0)
            {
                // Cleared so that only a frame from this run is saved.
                _imageCaptured = false;
                G.GetProcess().StartCamera();
                ButtonAcquire.Content = "Stop";
            }
            // At most 30 waits of 100 ms, so the wait gives up after about 3 seconds.
            for (int attempt = 0; attempt < 30; attempt++)
            {
                if (_imageCaptured)
                {
                    break;
                }
                // A thread joining itself can never finish, so this call only times out after 100
                // ms and works as a sleep.
                Thread.CurrentThread.Join(100);
            }
            // The file name is advanced even when no frame arrived. In that case nothing is
            // written.
            G.GetNextFileName(ref imageFileName);
            if (_imageCaptured)
            {
                WriteStatusLineToImageBytes();
                G.SaveImageToFile(imageFileName, _imageWidth, _imageHeight, _imageBytesWithStatus);
            }
        }

        /// <summary>
        /// Unlike the Record button, this path passes the name through G.GetNextFileName and passes
        /// true as the last argument of StartRecording.
        /// </summary>
        public void StartRecording(string fileName, int framesPerMin)
        {
            if (_executionState == 0)
            {
                G.GetProcess().StartCamera();
                ButtonAcquire.Content = "Stop";
            }
            G.GetNextFileName(ref fileName);
            G.GetProcess().StartRecording(fileName, framesPerMin, true);
            ButtonStartRecording.Content = "STOP Recording";
        }

        public void StopRecording()
        {
            G.GetProcess().StopRecording();
            ButtonStartRecording.Content = "Start Recording";
        }

        public void UpdateExecutionState(int executionState)
        {
            _executionState = executionState;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvalidateVisual));
        }

        public void UpdateStatusArea(string statusString)
        {
            _statusString = statusString;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvalidateVisual));
        }

        /// <summary>
        /// Copies the frame into a buffer that the window owns. Callers can then reuse their own
        /// array. Example: 640x480 at 3 bytes per pixel gives 921600 bytes.
        /// </summary>
        public void UpdateImage(int imageHeight, int imageWidth, byte[] imageBytes)
        {
            _imageHeight = imageHeight;
            _imageWidth = imageWidth;
            // Both buffers change together and the bitmap is dropped. This keeps the lengths equal
            // for WriteStatusLineToImageBytes and the bitmap size equal to the frame.
            if (_imageBytes.Length != imageBytes.Length)
            {
                Array.Resize(ref _imageBytes, imageBytes.Length);
                Array.Resize(ref _imageBytesWithStatus, imageBytes.Length);
                _bitmapSource = null;
            }
            Array.Copy(imageBytes, _imageBytes, _imageBytes.Length);
            _imageCaptured = true;
            // A hidden window still stores the frame and sets _imageCaptured. Only the repaint is
            // skipped.
            if (IsVisible)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvalidateVisual));
            }
        }

        /// <summary>
        /// Hands out the internal stamped buffer itself, not a copy. Its contents change on the
        /// next stamp or resize.
        /// </summary>
        public void GetProcessedImage(out byte[] imageBytes)
        {
            WriteStatusLineToImageBytes();
            imageBytes = _imageBytesWithStatus;
        }

        public void ReallyClose()
        {
            // The flag makes MainWindow_Closing let the close go ahead instead of minimizing.
            _reallyClose = true;
            Close();
        }

        public bool IsPositionerOk()
        {
            return _positionerOk;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only once the window is loaded, so the message hook is
            // attached here rather than in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Static, so it reaches window state through G.GetMainDlg(). It returns 0 when it acts and
        /// 1 when the positioner is not usable. handled=true keeps WPF from processing these
        /// messages further.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmShowPositioner)
            {
                handled = true;
                if (G.GetMainDlg().IsPositionerOk())
                {
                    G.GetPositionerDlg().Show();
                    G.GetPositionerDlg().Activate();
                    return IntPtr.Zero;
                }
                return (IntPtr)1;
            }
            if (msg == WmMovePositioner)
            {
                handled = true;
                if (G.GetMainDlg().IsPositionerOk())
                {
                    // lParam's sign gives the direction and its magnitude the distance. wParam
                    // picks the axis: 1 X, 2 Y, 3 Z. Example: wParam 2, lParam -250 calls
                    // MoveY(false, 250). lParam 0 gives MoveX/Y/Z(false, 0).
                    bool positive = lParam.ToInt32() > 0;
                    int distance = Math.Abs(lParam.ToInt32());
                    if (wParam.ToInt32() == 1)
                    {
                        G.GetPositioner().MoveX(positive, distance);
                    }
                    if (wParam.ToInt32() == 2)
                    {
                        G.GetPositioner().MoveY(positive, distance);
                    }
                    if (wParam.ToInt32() == 3)
                    {
                        G.GetPositioner().MoveZ(positive, distance);
                    }
                    // An unknown wParam moves nothing but still returns 0.
                    return IntPtr.Zero;
                }
                return (IntPtr)1;
            }
            // Every other message passes through with handled left false.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every queued InvalidateVisual runs this whole chain. The crosshair is drawn after the
        /// image so that it can size itself to ImageCamera. The magnifier is created only on the
        /// first pass, once the grid has real sizes.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            EnableControls();
            DisplayControls();
            if (!_magGrabbed)
            {
                DisplayImage();
            }
            DrawCrosshair();
            CreateMagnifier();
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Goes through MainWindow_Closing, so Escape minimizes unless ReallyClose set the
                // flag.
                Close();
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until MoveMagnifier has stored a size, there is nothing to rescale.
            if (!_imageCaptured || _imageCameraWidth == 0)
            {
                return;
            }
            // Scales the lens centre with the image. Example: width 600 to 900 moves _magX from
            // 300 to 450.
            _magX *= ImageCamera.ActualWidth / _imageCameraWidth;
            _magY *= ImageCamera.ActualHeight / _imageCameraHeight;
            if (_magFactor != 0)
            {
                MoveMagnifier(_magX, _magY);
            }
        }

        private void ButtonChange_Click(object sender, RoutedEventArgs e)
        {
            // Modal. The capsule text and redirect flag are read again after the dialog closes.
            G.GetChangeCapsuleDlg().ShowDialog();
            G.GetChangeCapsuleDlg().GetCapsule(out _capsule);
            _tempRedirected = G.GetChangeCapsuleDlg().GetRedirected();
        }

        private void RadioMagOff_Checked(object sender, RoutedEventArgs e)
        {
            if (_dialogInitialized)
            {
                ScrollViewerMag.Visibility = Visibility.Hidden;
            }
            // Set even before initialization, so the lens starts in the off state.
            _magFactor = 0;
        }

        private void RadioMagX2_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored until the window is initialized and a frame has arrived. Until then
            // MoveMagnifier would have no image to scale.
            if (_dialogInitialized && _imageBytes.Length != 0)
            {
                _magFactor = 2;
                MoveMagnifier(_magX, _magY);
                ScrollViewerMag.Visibility = Visibility.Visible;
            }
        }

        private void RadioMagX4_Checked(object sender, RoutedEventArgs e)
        {
            if (_dialogInitialized && _imageBytes.Length != 0)
            {
                _magFactor = 4;
                MoveMagnifier(_magX, _magY);
                ScrollViewerMag.Visibility = Visibility.Visible;
            }
        }

        private void RadioMagX8_Checked(object sender, RoutedEventArgs e)
        {
            if (_dialogInitialized && _imageBytes.Length != 0)
            {
                _magFactor = 8;
                MoveMagnifier(_magX, _magY);
                ScrollViewerMag.Visibility = Visibility.Visible;
            }
        }

        private void CheckboxGridlines_Click(object sender, RoutedEventArgs e)
        {
            _gridlinesOn = CheckboxGridlines.IsChecked == true;
            DrawCrosshair();
            // When shown, the lens is placed again after the crosshair canvas changes.
            if (_magFactor != 0)
            {
                MoveMagnifier(_magX, _magY);
            }
        }

        private void ImageCamera_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double mouseX = e.GetPosition(ImageCamera).X;
            double mouseY = e.GetPosition(ImageCamera).Y;
            // Hit test against the shown lens rectangle centred on _magX, _magY.
            if (ScrollViewerMag.Visibility == Visibility.Visible &&
                mouseX > _magX - ScrollViewerMag.Width / 2 && mouseX < _magX + ScrollViewerMag.Width / 2 &&
                mouseY > _magY - ScrollViewerMag.Height / 2 && mouseY < _magY + ScrollViewerMag.Height / 2)
            {
                _magGrabX = mouseX;
                _magGrabY = mouseY;
                _magGrabbed = true;
                // Capture keeps move and button-up events coming while the pointer leaves the
                // image during a drag.
                ImageCamera.CaptureMouse();
                SetCursor();
            }
        }

        private void ImageCamera_MouseMove(object sender, MouseEventArgs e)
        {
            double mouseX = e.GetPosition(ImageCamera).X;
            double mouseY = e.GetPosition(ImageCamera).Y;
            if (_magGrabbed)
            {
                // MoveMagnifier may clamp the requested centre, so _magX can differ from the value
                // passed.
                MoveMagnifier(_magX + (mouseX - _magGrabX), _magY + (mouseY - _magGrabY));
                _magGrabX = mouseX;
                _magGrabY = mouseY;
            }
            SetCursor();
        }

        private void ImageCamera_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _magGrabbed = false;
            ImageCamera.ReleaseMouseCapture();
            SetCursor();
        }

        private void ImageCamera_MouseLeave(object sender, MouseEventArgs e)
        {
            _magGrabbed = false;
        }

        /// <summary>
        /// Picks one of three cursors: grabbed while dragging, grab while hovering over the shown
        /// lens, and the arrow otherwise.
        /// </summary>
        private void SetCursor()
        {
            double mouseX = Mouse.GetPosition(ImageCamera).X;
            double mouseY = Mouse.GetPosition(ImageCamera).Y;
            if (_magGrabbed)
            {
                ImageCamera.Cursor = CursorGrabbed;
                return;
            }
            // ScrollViewerMag is null until the first render has created it.
            if (ScrollViewerMag != null && ScrollViewerMag.Visibility == Visibility.Visible &&
                mouseX > _magX - ScrollViewerMag.Width / 2 && mouseX < _magX + ScrollViewerMag.Width / 2 &&
                mouseY > _magY - ScrollViewerMag.Height / 2 && mouseY < _magY + ScrollViewerMag.Height / 2)
            {
                ImageCamera.Cursor = CursorGrab;
                return;
            }
            ImageCamera.Cursor = Cursors.Arrow;
        }

        private void ButtonCamera_Click(object sender, RoutedEventArgs e)
        {
            // Camera settings are read into a struct and handed to the dialog, which is shown
            // non-modally.
            CameraParameters parameters = default(CameraParameters);
            G.GetProcess().GetCameraParams(ref parameters);
            G.GetAdvancedDlg().SetParams(parameters);
            G.GetAdvancedDlg().Show();
            G.GetAdvancedDlg().Activate();
        }

        private void ButtonPositioner_Click(object sender, RoutedEventArgs e)
        {
            G.GetPositionerDlg().Show();
            G.GetPositionerDlg().Activate();
        }

        private void ButtonAcquire_Click(object sender, RoutedEventArgs e)
        {
            // In state 0 this starts the camera and in state 2 it stops it. In any other state the
            // click does nothing.
            if (_executionState == 0)
            {
                _imageCaptured = false;
                G.GetProcess().StartCamera();
                ButtonAcquire.Content = "Stop";
                return;
            }
            if (_executionState == 2)
            {
                G.GetProcess().Stop();
                ButtonAcquire.Content = "Acquire";
            }
        }

        private void ButtonSaveImage_Click(object sender, RoutedEventArgs e)
        {
            SeqCmdSaveImageWindow dialog = new SeqCmdSaveImageWindow(false);
            if (dialog.ShowDialog() == true)
            {
                string fileName;
                dialog.GetParameters(out fileName);
                // Saves the stamped copy. This path does not call G.GetNextFileName, so the name
                // chosen in the dialog is used as returned.
                WriteStatusLineToImageBytes();
                G.SaveImageToFile(fileName, _imageWidth, _imageHeight, _imageBytesWithStatus);
            }
        }

        private void ButtonStartRecording_Click(object sender, RoutedEventArgs e)
        {
            // Toggles recording based on the process state rather than the button text.
            if (!G.GetProcess().IsRecording())
            {
                SeqCmdStartRecordingWindow dialog = new SeqCmdStartRecordingWindow(false);
                if (dialog.ShowDialog() == true)
                {
                    string fileName;
                    int framesPerMin;
                    dialog.GetParameters(out fileName, out framesPerMin);
                    G.GetProcess().StartRecording(fileName, framesPerMin, false);
                    ButtonStartRecording.Content = "STOP Recording";
                }
            }
            else
            {
                G.GetProcess().StopRecording();
                ButtonStartRecording.Content = "Start Recording";
            }
        }

        private void EnableControls()
        {
            // The camera dialog opens if either the camera or the lamp shutter is usable.
            ButtonCamera.IsEnabled = _cameraOk || _lampShutterOk;
            ButtonPositioner.IsEnabled = _positionerOk;
            ButtonAcquire.IsEnabled = _cameraOk;
            ButtonSaveImage.IsEnabled = _executionState == 2 && _imageBytes.Length != 0;
            ButtonStartRecording.IsEnabled = _executionState == 2 && _imageBytes.Length != 0;
        }

        private void DisplayControls()
        {
            if (_tempRedirected)
            {
                TextboxSerial.Text = _capsule;
                // Positive values show two decimals (4.2 becomes "4.20"), zero shows blank, and
                // negatives show "Error".
                if (_temperature > 0)
                {
                    TextboxTemperature.Text = string.Format("{0:F2}", _temperature);
                }
                else if (_temperature == 0)
                {
                    TextboxTemperature.Text = "";
                }
                else
                {
                    TextboxTemperature.Text = "Error";
                }
            }
            else
            {
                TextboxSerial.Text = "";
                TextboxTemperature.Text = "...";
            }
            // Resets the Acquire label when the state drops back to 0 from elsewhere.
            if (_executionState == 0)
            {
                ButtonAcquire.Content = "Acquire";
            }
            // The recording label follows the process, so recordings started or stopped elsewhere
            // are reflected on the next render.
            if (G.GetProcess() != null && G.GetProcess().IsRecording())
            {
                ButtonStartRecording.Content = "STOP Recording";
            }
            else
            {
                ButtonStartRecording.Content = "Start Recording";
            }
            TextboxStatus.Text = _statusString;
        }

        private void DisplayImage()
        {
            // Nothing is drawn before the first frame or after a cleared capture, so the last
            // image stays on screen.
            if (_imageBytes.Length == 0 || !_imageCaptured)
            {
                return;
            }
            if (_bitmapSource == null)
            {
                _bitmapSource = new WriteableBitmap(_imageWidth, _imageHeight, 96, 96, PixelFormats.Bgr24, null);
            }
            // Bytes per row, rounded up to whole bytes. Example: width 640 gives (640*24+7)/8 =
            // 1920.
            int stride = (_imageWidth * PixelFormats.Bgr24.BitsPerPixel + 7) / 8;
            _bitmapSource.WritePixels(new Int32Rect(0, 0, _imageWidth, _imageHeight), _imageBytes, stride, 0);
            ImageCamera.Source = _bitmapSource;
            if (ImageMag != null)
            {
                // The lens shares the same bitmap, so it always shows the current frame.
                ImageMag.Source = _bitmapSource;
            }
            // The image is stretched to the grid each render. The crosshair and lens then take
            // their sizes from ImageCamera.
            ImageCamera.Height = GridCamera.ActualHeight;
            ImageCamera.Width = GridCamera.ActualWidth;
        }

        /// <summary>
        /// Copies the frame and pins the copy so that a GDI+ bitmap can wrap its memory directly.
        /// Drawing therefore writes straight into _imageBytesWithStatus. The pin is freed in
        /// finally even if drawing throws.
        /// </summary>
        private void WriteStatusLineToImageBytes()
        {
            int status = 0;
            double temperature = 0;
            double field = 0;
            double pressure = 0;
            Array.Copy(_imageBytes, _imageBytesWithStatus, _imageBytes.Length);
            GCHandle pinnedBytes = GCHandle.Alloc(_imageBytesWithStatus, GCHandleType.Pinned);
            try
            {
                IntPtr scan0 = pinnedBytes.AddrOfPinnedObject();
                int stride = (_imageWidth * PixelFormats.Bgr24.BitsPerPixel + 7) / 8;
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(_imageWidth, _imageHeight, stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, scan0);
                // The same status variable is passed to all three readings and is not checked
                // afterwards.
                G.GetMv().GetTemperature(ref temperature, ref status);
                G.GetMv().GetField(ref field, ref status);
                G.GetMv().GetPressure(ref pressure, ref status);
                // "G" gives the culture's short date and long time. "{0,4:F2}" pads to at least 4
                // characters with two decimals, for example 300 becomes "300.00".
                string statusLine = " " + DateTime.Now.ToString("G")
                    + "   " + string.Format("{0,4:F2}", temperature) + " K"
                    + "   " + string.Format("{0,4:F2}", field) + " Oe"
                    + "   " + string.Format("{0,4:F2}", pressure) + " Torr";
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
                // The black band covers the bottom 5% of rows. Example: height 480 fills rows 456
                // to 479. The font size is width/50, so 12.8 for width 640.
                graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Black), 0, _imageHeight * 95 / 100, _imageWidth, _imageHeight * 5 / 100);
                graphics.DrawString(statusLine, new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, _imageWidth / 50f),
                    new System.Drawing.SolidBrush(System.Drawing.Color.LightGreen), 0f, _imageHeight * 95f / 100f);
                graphics.Dispose();
                bitmap.Dispose();
            }
            finally
            {
                pinnedBytes.Free();
            }
        }

        /// <summary>
        /// The parameters come as x1, x2, y1, y2, not x1, y1, x2, y2. SnapsToDevicePixels keeps the
        /// 1-pixel lines sharp.
        /// </summary>
        private static Line CreateCrosshairLine(double x1, double x2, double y1, double y2)
        {
            return new Line
            {
                Stroke = Brushes.Red,
                StrokeThickness = 1,
                SnapsToDevicePixels = true,
                X1 = x1,
                X2 = x2,
                Y1 = y1,
                Y2 = y2
            };
        }

        private void DrawCrosshair()
        {
            // The canvas is built once and ignores hit tests, so mouse events reach ImageCamera
            // underneath.
            if (CanvasCrosshair == null)
            {
                CanvasCrosshair = new Canvas();
                CanvasCrosshair.Background = Brushes.Transparent;
                CanvasCrosshair.IsEnabled = false;
                CanvasCrosshair.IsHitTestVisible = false;
                CanvasCrosshair.ClipToBounds = true;
            }
            if (_gridlinesOn && !GridCamera.Children.Contains(CanvasCrosshair))
            {
                GridCamera.Children.Add(CanvasCrosshair);
            }
            else if (!_gridlinesOn && GridCamera.Children.Contains(CanvasCrosshair))
            {
                GridCamera.Children.Remove(CanvasCrosshair);
                // With gridlines off the canvas is removed and nothing is drawn.
                return;
            }
            // Before the image has a size, the canvas fills the grid from its top-left corner.
            // Afterwards it is centred over the image at the image's size.
            if (ImageCamera.ActualHeight == 0)
            {
                CanvasCrosshair.HorizontalAlignment = HorizontalAlignment.Left;
                CanvasCrosshair.VerticalAlignment = VerticalAlignment.Top;
                CanvasCrosshair.Height = GridCamera.ActualHeight;
                CanvasCrosshair.Width = GridCamera.ActualWidth;
            }
            else
            {
                CanvasCrosshair.HorizontalAlignment = HorizontalAlignment.Center;
                CanvasCrosshair.VerticalAlignment = VerticalAlignment.Center;
                CanvasCrosshair.Height = ImageCamera.ActualHeight;
                CanvasCrosshair.Width = ImageCamera.ActualWidth;
            }
            CanvasCrosshair.Children.Clear();

            double height = CanvasCrosshair.Height;
            double width = CanvasCrosshair.Width;
            double centerX = width / 2;
            double centerY = height / 2;
            // Ticks on both axes use width/8, so the spacing is equal in pixels. Example: 800x600
            // puts the centre at (400,300), with 20-pixel ticks at 100, 200 and 300 on each side:
            // 14 lines in all.
            double tickSpacing = width / 8;

            CanvasCrosshair.Children.Add(CreateCrosshairLine(0, width, centerY, centerY));
            CanvasCrosshair.Children.Add(CreateCrosshairLine(centerX, centerX, 0, height));
            for (int tick = 1; tick <= 3; tick++)
            {
                double offset = tick * tickSpacing;
                CanvasCrosshair.Children.Add(CreateCrosshairLine(centerX - 10, centerX + 10, centerY - offset, centerY - offset));
                CanvasCrosshair.Children.Add(CreateCrosshairLine(centerX - 10, centerX + 10, centerY + offset, centerY + offset));
                CanvasCrosshair.Children.Add(CreateCrosshairLine(centerX - offset, centerX - offset, centerY - 10, centerY + 10));
                CanvasCrosshair.Children.Add(CreateCrosshairLine(centerX + offset, centerX + offset, centerY - 10, centerY + 10));
            }
        }

        /// <summary>
        /// Runs once. The lens is a third of the grid, starts at the grid centre, is hidden until a
        /// magnification is chosen, and ignores hit tests.
        /// </summary>
        private void CreateMagnifier()
        {
            if (ScrollViewerMag != null)
            {
                return;
            }
            ScrollViewerMag = new ScrollViewer();
            ImageMag = new Image();
            ScrollViewerMag.HorizontalAlignment = HorizontalAlignment.Left;
            ScrollViewerMag.VerticalAlignment = VerticalAlignment.Top;
            ScrollViewerMag.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollViewerMag.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollViewerMag.Height = GridCamera.ActualHeight / 3;
            ScrollViewerMag.Width = GridCamera.ActualWidth / 3;
            _magX = GridCamera.ActualWidth / 2;
            _magY = GridCamera.ActualHeight / 2;
            ScrollViewerMag.Padding = new Thickness(2, 2, 2, 2);
            ScrollViewerMag.Background = Brushes.LightBlue;
            ScrollViewerMag.IsEnabled = false;
            ScrollViewerMag.IsHitTestVisible = false;
            ScrollViewerMag.Content = ImageMag;
            ScrollViewerMag.Visibility = Visibility.Hidden;
            GridCamera.Children.Add(ScrollViewerMag);
        }

        private void MoveMagnifier(double x, double y)
        {
            // Returns before any layout, leaving _magX and _magY unchanged.
            if (ImageCamera.ActualWidth <= 0)
            {
                return;
            }
            _magX = x;
            _magY = y;
            ScrollViewerMag.Height = ImageCamera.ActualHeight / 3;
            ScrollViewerMag.Width = ImageCamera.ActualWidth / 3;
            ImageMag.Height = ImageCamera.ActualHeight * _magFactor;
            ImageMag.Width = ImageCamera.ActualWidth * _magFactor;

            // Smallest centre offset that keeps the scroll inside the enlarged image. It equals
            // half the lens divided by the factor. Example: image 600x450 at 4x gives lens
            // 200x150, inner image 2400x1800, minX 25, minY 18.75.
            double minX = ScrollViewerMag.Width / 2 / (ImageMag.Width / ImageCamera.ActualWidth);
            double minY = ScrollViewerMag.Height / 2 / (ImageMag.Height / ImageCamera.ActualHeight);
            _magX = Math.Min(Math.Max(minX, _magX), ImageCamera.ActualWidth - minX);
            _magY = Math.Min(Math.Max(minY, _magY), ImageCamera.ActualHeight - minY);

            double left = (GridCamera.ActualWidth - ImageCamera.ActualWidth) / 2 + _magX - ScrollViewerMag.Width / 2;
            double top = (GridCamera.ActualHeight - ImageCamera.ActualHeight) / 2 + _magY - ScrollViewerMag.Height / 2;
            ScrollViewerMag.Margin = new Thickness(left, top, 0, 0);
            // Scrolls so the spot under the lens centre sits at the lens centre. With the example,
            // offset = _magX*4 - 100, which runs from 0 at 25 to 2200 (2400-200) at 575.
            ScrollViewerMag.ScrollToHorizontalOffset(_magX / ImageCamera.ActualWidth * ImageMag.Width - ScrollViewerMag.Width / 2);
            ScrollViewerMag.ScrollToVerticalOffset(_magY / ImageCamera.ActualHeight * ImageMag.Height - ScrollViewerMag.Height / 2);

            // Clip rectangle in the lens's own coordinates, matching the image bounds. Near an
            // edge the lens therefore never draws past the image.
            Point clipTopLeft = new Point(ScrollViewerMag.Width / 2 - _magX, ScrollViewerMag.Height / 2 - _magY);
            Point clipBottomRight = new Point(ImageCamera.ActualWidth - (_magX - ScrollViewerMag.Width / 2), ImageCamera.ActualHeight - (_magY - ScrollViewerMag.Height / 2));
            ScrollViewerMag.Clip = new RectangleGeometry(new Rect(clipTopLeft, clipBottomRight));

            // Stored so that MainWindow_SizeChanged can rescale the centre when the window is
            // resized.
            _imageCameraHeight = ImageCamera.ActualHeight;
            _imageCameraWidth = ImageCamera.ActualWidth;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_reallyClose)
            {
                e.Cancel = false;
                return;
            }
            // Cancels the close, hides the advanced dialog and minimizes. The window stays alive
            // for later use.
            e.Cancel = true;
            G.GetAdvancedDlg().Hide();
            WindowState = WindowState.Minimized;
        }
    }
}
