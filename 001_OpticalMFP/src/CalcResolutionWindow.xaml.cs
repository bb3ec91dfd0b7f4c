/*
 * Small dialog that turns a group and an element, picked in two combo boxes, into resolution =
 * 2^(group + (element - 1) / 6). It also shows a line width of half the reciprocal, both to six
 * decimals. Closing only hides the window, so the owner can show the same instance again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace OpticalMFP
{
    /// <summary>
    /// Interaction logic for CalcResolutionWindow.xaml
    /// </summary>
    public partial class CalcResolutionWindow : System.Windows.Window
    {
        private int _group;
        private int _element;
        private double _resolution;
        private double _lineWidth;

        public CalcResolutionWindow(IntPtr mvWindowHandle)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // The owner is a native window handle, so this WPF window stays tied to that window.
            helper.Owner = mvWindowHandle;

            InitializeComponent();

            ComboboxGroup.SelectedIndex = 3;
            ComboboxElement.SelectedIndex = 0;
        }

        private void CalcResolutionWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void ComboboxGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Group index 0 means group -2, and element index 0 means element 1. The defaults
            // (group index 3, element index 0) give 2^1 = 2.000000 and 1 / 4 = 0.250000. Element 4
            // of group 1 gives 2^1.5 ≈ 2.828427.
            _group = ComboboxGroup.SelectedIndex - 2;
            _element = ComboboxElement.SelectedIndex + 1;
            _resolution = Math.Pow(2, _group + (_element - 1) / 6.0);
            _lineWidth = 1.0 / (_resolution * 2.0);

            TextboxResolution.Text = String.Format("{0:F6}", _resolution);
            TextboxLineWidth.Text = String.Format("{0:F6}", _lineWidth);
        }
        private void ComboboxElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _group = ComboboxGroup.SelectedIndex - 2;
            _element = ComboboxElement.SelectedIndex + 1;
            _resolution = Math.Pow(2, _group + (_element - 1) / 6.0);
            _lineWidth = 1.0 / (_resolution * 2.0);

            TextboxResolution.Text = String.Format("{0:F6}", _resolution);
            TextboxLineWidth.Text = String.Format("{0:F6}", _lineWidth);
        }

        private void CalcResolutionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
