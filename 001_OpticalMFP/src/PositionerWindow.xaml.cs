/*
 * A tool window for jogging a positioner along X, Y and Z at a chosen speed. Three small canvases
 * each hold a wedge-shaped polyline built by CreateSpeedPolygons. Hovering darkens a wedge's
 * outline. Clicking a wedge stores the matching PositionerBase speed in _speed, and
 * DrawSpeedPolygon then fills only that wedge green. The six repeat buttons pass _speed and a
 * direction to the object from G.GetPositioner() and report a false return through G.GetMainDlg().
 * Closing is turned into hiding, so the same instance is reused, and each change of visibility
 * rereads the waveform configuration; the DAC box and Scan button stay visible only in debug mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using OpticalMFP.Hardware;


namespace OpticalMFP 
{
	public partial class PositionerWindow : Window
	{
        /// <summary>
        /// Wedge outlines are created in code by CreateSpeedPolygons, not declared in XAML; Stroke
        /// shows hover and Fill shows the selected speed.
        /// </summary>
        protected Polyline PolylineSlow;
        protected Polyline PolylineMedium;
        protected Polyline PolylineFast;

        /// <summary>
        /// The speed passed to every move call; it starts at SPEED_MED and changes only when a
        /// speed canvas is clicked.
        /// </summary>
        private int _speed = PositionerBase.SPEED_MED;


        public PositionerWindow(IntPtr owner)
		{
			// Setting Owner through the helper ties this WPF window to a native window handle, so
			// it is owned by that window and stays in front of it.
			var wih = new WindowInteropHelper(this) { Owner = owner };

			InitializeComponent();
			// Must run after InitializeComponent, because it reads the canvas sizes and adds
			// children to canvases that InitializeComponent creates.
			CreateSpeedPolygons();

            // Hidden controls still keep their layout space, so outside debug mode the height is
            // also cut to 275.
            if( !G.GetDebugMode() )
            {
                TextboxDAC.Visibility = Visibility.Hidden;
                ButtonScan.Visibility = Visibility.Hidden;
                Height = 275;
            }
		}


        /// <summary>
        /// Escape goes through Close, which the Closing handler turns into a hide.
        /// </summary>
        private void PositionerWindow_KeyUp( object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }


        /// <summary>
        /// Hover changes only the outline, while the green fill set by DrawSpeedPolygon marks the
        /// selected speed, so the two kinds of feedback do not overwrite each other.
        /// </summary>
        private void CanvasSpeedSlow_MouseEnter(object sender, MouseEventArgs e)
        {	// Highlight the speed indicator
            PolylineSlow.Stroke = Brushes.Black;
        }


        private void CanvasSpeedSlow_MouseLeave(object sender, MouseEventArgs e)
        {	// Unhighlight the speed indicator
            PolylineSlow.Stroke = Brushes.Gray;
        }


        /// <summary>
        /// Selecting a speed updates the stored value, the fill highlight and the label together;
        /// the label reads Small, Medium or Large for slow, medium and fast.
        /// </summary>
        private void CanvasSpeedSlow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _speed = PositionerBase.SPEED_SLOW;
            DrawSpeedPolygon(_speed);
            TextboxSpeed.Text = "Small";
        }


        private void CanvasSpeedMedium_MouseEnter(object sender, MouseEventArgs e)
        {
            PolylineMedium.Stroke =  Brushes.Black;
        }


        private void CanvasSpeedMedium_MouseLeave(object sender, MouseEventArgs e)
        {	// Unhighlight the speed indicator
            PolylineMedium.Stroke = Brushes.Gray;
        }


        private void CanvasSpeedMedium_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _speed = PositionerBase.SPEED_MED;
            DrawSpeedPolygon(_speed);
            TextboxSpeed.Text = "Medium";
        }


        private void CanvasSpeedFast_MouseEnter(object sender, MouseEventArgs e)
        {
            PolylineFast.Stroke = Brushes.Black;
        }


        private void CanvasSpeedFast_MouseLeave(object sender, MouseEventArgs e)
        {	// Unhighlight the speed indicator
            PolylineFast.Stroke =  Brushes.Gray;
        }


        private void CanvasSpeedFast_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _speed = PositionerBase.SPEED_FAST;
            DrawSpeedPolygon(_speed);
            TextboxSpeed.Text = "Large";
        }


        /// <summary>
        /// A RepeatButton raises Click again and again while it is held, so holding it issues a
        /// series of MoveX calls; a false return is only reported in the main status area, with no
        /// retry.
        /// </summary>
        private void RepeatButtonXdec_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveX(false, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


        private void RepeatButtonXinc_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveX(true, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


        private void RepeatButtonYdec_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveY(false, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


        private void RepeatButtonYinc_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveY(true, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


        private void RepeatButtonZdec_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveZ(false, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


        private void RepeatButtonZinc_Click(object sender, RoutedEventArgs e)
        {
            if (false == G.GetPositioner().MoveZ(true, _speed))
            {
                G.GetMainDlg().UpdateStatusArea("Error moving BRIRIREX Positioner");
            }
        }


		/// <summary>
		/// Builds each wedge from five points in canvas coordinates, where y grows downward:
		/// bottom-left, bottom-right, top-right, top-left, then bottom-left again to close the
		/// outline. The right edge is higher than the left, and both rise for each faster speed. On
		/// a 30 by 40 canvas, slow gives (0,40),(30,40),(30,20),(0,30),(0,40); medium lifts the
		/// right and left tops to 10 and 20, and fast to 0 and 10.
		/// </summary>
		private void CreateSpeedPolygons()
		{
            // Speed indicator polygon (slow)
            Point point0 = new Point(CanvasSpeedSlow.Width * 0.0/3.0, CanvasSpeedSlow.Height * 4.0 / 4.0);
            Point point1 = new Point(CanvasSpeedSlow.Width * 3.0/3.0, CanvasSpeedSlow.Height * 4.0 / 4.0);
            Point point2 = new Point(CanvasSpeedSlow.Width * 3.0/3.0, CanvasSpeedSlow.Height * 2.0 / 4.0);
            Point point3 = new Point(CanvasSpeedSlow.Width * 0.0/3.0, CanvasSpeedSlow.Height * 3.0 / 4.0);
            Point point4 = new Point(CanvasSpeedSlow.Width * 0.0/3.0, CanvasSpeedSlow.Height * 4.0 / 4.0);
            PointCollection polygonPoints = new PointCollection { point0, point1, point2, point3, point4 };

            PolylineSlow = new Polyline();
            PolylineSlow.Stroke = Brushes.Gray;
            PolylineSlow.Fill = Brushes.LightGray;
            PolylineSlow.StrokeThickness = 1;
            PolylineSlow.HorizontalAlignment = HorizontalAlignment.Left;
            PolylineSlow.VerticalAlignment = VerticalAlignment.Top;
            PolylineSlow.Points = polygonPoints;
            CanvasSpeedSlow.Children.Add(PolylineSlow);
            CanvasSpeedSlow.Background = Brushes.Transparent;	// Required to get mouse events
            CanvasSpeedSlow.SnapsToDevicePixels = true;

            // Speed indicator polygon (medium)
            point0 = new Point(CanvasSpeedMedium.Width * 0.0 / 3.0, CanvasSpeedMedium.Height * 4.0 / 4.0);
            point1 = new Point(CanvasSpeedMedium.Width * 3.0 / 3.0, CanvasSpeedMedium.Height * 4.0 / 4.0);
            point2 = new Point(CanvasSpeedMedium.Width * 3.0 / 3.0, CanvasSpeedMedium.Height * 1.0 / 4.0);
            point3 = new Point(CanvasSpeedMedium.Width * 0.0 / 3.0, CanvasSpeedMedium.Height * 2.0 / 4.0);
            point4 = new Point(CanvasSpeedMedium.Width * 0.0 / 3.0, CanvasSpeedMedium.Height * 4.0 / 4.0);
            polygonPoints = new PointCollection { point0, point1, point2, point3, point4 };

            PolylineMedium = new Polyline();
            PolylineMedium.Stroke = Brushes.Gray;
            PolylineMedium.Fill = Brushes.LightGray;
            PolylineMedium.StrokeThickness = 1;
            PolylineMedium.HorizontalAlignment = HorizontalAlignment.Left;
            PolylineMedium.VerticalAlignment = VerticalAlignment.Top;
            PolylineMedium.Points = polygonPoints;
            CanvasSpeedMedium.Children.Add(PolylineMedium);
            CanvasSpeedMedium.Background = Brushes.Transparent;	// Required to get mouse events
            CanvasSpeedMedium.SnapsToDevicePixels = true;

            // Speed indicator polygon (fast)
            point0 = new Point(CanvasSpeedFast.Width * 0.0 / 3.0, CanvasSpeedFast.Height * 4.0 / 4.0);
            point1 = new Point(CanvasSpeedFast.Width * 3.0 / 3.0, CanvasSpeedFast.Height * 4.0 / 4.0);
            point2 = new Point(CanvasSpeedFast.Width * 3.0 / 3.0, CanvasSpeedFast.Height * 0.0 / 4.0);
            point3 = new Point(CanvasSpeedFast.Width * 0.0 / 3.0, CanvasSpeedFast.Height * 1.0 / 4.0);
            point4 = new Point(CanvasSpeedFast.Width * 0.0 / 3.0, CanvasSpeedFast.Height * 4.0 / 4.0);
            polygonPoints = new PointCollection { point0, point1, point2, point3, point4 };

            PolylineFast = new Polyline();
            PolylineFast.Stroke = Brushes.Gray;
            PolylineFast.Fill = Brushes.LightGray;
            PolylineFast.StrokeThickness = 1;
            PolylineFast.HorizontalAlignment = HorizontalAlignment.Left;
            PolylineFast.VerticalAlignment = VerticalAlignment.Top;
            PolylineFast.Points = polygonPoints;
            CanvasSpeedFast.Children.Add(PolylineFast);
            CanvasSpeedFast.Background = Brushes.Transparent;	// Required to get mouse events
            CanvasSpeedFast.SnapsToDevicePixels = true;

            // Fills whichever wedge's PositionerBase constant equals 2.
            DrawSpeedPolygon(2);
		}


        /// <summary>
        /// Resets all three fills to light gray first, then fills at most one green; a value that
        /// matches no constant leaves all three gray.
        /// </summary>
        private void DrawSpeedPolygon(int speed)
        {
            PolylineSlow.Fill = Brushes.LightGray;
            PolylineMedium.Fill = Brushes.LightGray;
            PolylineFast.Fill = Brushes.LightGray;
            if (PositionerBase.SPEED_SLOW == speed)
            {
                PolylineSlow.Fill = Brushes.Green;
            }
            if (PositionerBase.SPEED_MED == speed)
            {
                PolylineMedium.Fill = Brushes.Green;
            }
            if (PositionerBase.SPEED_FAST == speed)
            {
                PolylineFast.Fill = Brushes.Green;
            }
        }


        /// <summary>
        /// Cancelling keeps the window and its state alive so it can be shown again, since a closed
        /// WPF window cannot be reopened with Show.
        /// </summary>
        private void PositionerWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;	// Change Close() into Hide()
            Hide();
        }


        /// <summary>
        /// Fires on both show and hide, so ReadWaveformConfig runs each time the window appears and
        /// again when it is hidden.
        /// </summary>
        private void PositionerWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            G.GetPositioner().ReadWaveformConfig();
        }


        private void ButtonScan_Click(object sender, RoutedEventArgs e)
        {
            // Non-numeric text leaves finalDAC at 0, because TryParse sets its out value to 0 on
            // failure, and the scan still runs.
            int finalDAC = 0;
            int.TryParse(this.TextboxDAC.Text, out finalDAC);

            G.GetPositioner().Scan(BRIRIREX.Piezo.Axis.Y, finalDAC, 500);
        }
	
	} // class
} // namespace
