/*
 * Modal editor for a move command's axis, direction and step size. SetParameters stores the values
 * and checks the matching radio buttons. OK copies the checked buttons back, sets DialogResult to
 * true and closes, while Cancel closes without setting it. GetParameters returns the stored
 * values, which SeqCmdMove reads only after a true result.
 */
namespace OpticalMFP
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using OpticalMFP.Hardware;

    /// <summary>
    /// Interaction logic for SeqCmdMoveWindow.xaml
    /// </summary>
    public partial class SeqCmdMoveWindow : Window
    {
        private int _axis;
        private bool _forward;
        private int _speed;

        /// <summary>
        /// Owner is set from a native window handle, so the dialog is owned by that window; the
        /// defaults match SeqCmdMove's.
        /// </summary>
        public SeqCmdMoveWindow(System.IntPtr mvWindowHandle)
        {
            WindowInteropHelper Helper = new WindowInteropHelper(this);
            Helper.Owner = mvWindowHandle;

            _axis = PositionerBase.AXIS_X;
            _forward = true;
            _speed = PositionerBase.SPEED_SLOW;

            InitializeComponent();
        }


        public void SetParameters(int axis, bool forward, int speed)
        {
            _axis = axis;
            _forward = forward;
            _speed = speed;

            // A value matching no constant checks no button in that group, leaving whatever the
            // XAML sets.
            if (_axis == PositionerBase.AXIS_X)
            {
                RadioX.IsChecked = true;
            }
            if (_axis == PositionerBase.AXIS_Y)
            {
                RadioY.IsChecked = true;
            }
            if (_axis == PositionerBase.AXIS_Z)
            {
                RadioZ.IsChecked = true;
            }

            if (_forward)
            {
                RadioForward.IsChecked = true;
            }
            if (!_forward)
            {
                RadioBackward.IsChecked = true;
            }

            if (_speed == PositionerBase.SPEED_SLOW)
            {
                RadioSlow.IsChecked = true;
            }
            if (_speed == PositionerBase.SPEED_MED)
            {
                RadioMedium.IsChecked = true;
            }
            if (_speed == PositionerBase.SPEED_FAST)
            {
                RadioFast.IsChecked = true;
            }
        }


        public void GetParameters(out int axis, out bool forward, out int speed)
        {
            axis = _axis;
            forward = _forward;
            speed = _speed;
        }


        /// <summary>
        /// Within each group, only a checked button changes the field, so a group with nothing
        /// checked keeps the value from SetParameters.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (RadioX.IsChecked == true)
            {
                _axis = PositionerBase.AXIS_X;
            }
            if (RadioY.IsChecked == true)
            {
                _axis = PositionerBase.AXIS_Y;
            }
            if (RadioZ.IsChecked == true)
            {
                _axis = PositionerBase.AXIS_Z;
            }

            if (RadioForward.IsChecked == true)
            {
                _forward = true;
            }
            if (RadioBackward.IsChecked == true)
            {
                _forward = false;
            }

            if (RadioSlow.IsChecked == true)
            {
                _speed = PositionerBase.SPEED_SLOW;
            }
            if (RadioMedium.IsChecked == true)
            {
                _speed = PositionerBase.SPEED_MED;
            }
            if (RadioFast.IsChecked == true)
            {
                _speed = PositionerBase.SPEED_FAST;
            }

            DialogResult = true;
            Close();
        }


        /// <summary>
        /// DialogResult is left unset, so ShowDialog does not return true and the caller keeps its
        /// old settings.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
