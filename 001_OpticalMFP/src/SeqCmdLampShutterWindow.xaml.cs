/*
 * A modal editor for one lamp/shutter command. SetParameters loads values into the radio buttons,
 * the slider and the text box. The slider and the text box mirror each other, and typed text is
 * checked against the range 1 to 100 when the box loses focus. ButtonOk_Click reads the controls
 * back into the fields and sets DialogResult, after which GetParameters returns a brightness of 0
 * when the lamp is off.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;


namespace OpticalMFP {
public partial class SeqCmdLampShutterWindow : Window
{
    private int _lampBrightness;
    private bool _shutterOpen;


    public SeqCmdLampShutterWindow(IntPtr mvWindowHandle)
    {
        var hw = new WindowInteropHelper(this) { Owner = mvWindowHandle };  // required to prevent min/restore from restoring Measurment window as well

        InitializeComponent();

        // These defaults are shown until SetParameters replaces them.
        _lampBrightness = 50;       

        RadioLampOff.IsChecked = false;
        RadioLampOn.IsChecked = true;
        SliderLamp.Value = _lampBrightness;
        TextboxLamp.Text = string.Format("{0:D1}", _lampBrightness);

        RadioShutterClose.IsChecked = false;
        RadioShutterOpen.IsChecked = true;
    }


    public void SetParameters(int lampBrightness, bool shutterOpen)
    {
        _lampBrightness = lampBrightness;
        _shutterOpen = shutterOpen;

        // A brightness of 0 checks Off and disables the slider and text box, but leaves the slider
        // where it was, so turning the lamp on again starts from that value.
        RadioLampOff.IsChecked = (_lampBrightness == 0);
        RadioLampOn.IsChecked  = (_lampBrightness > 0);
        SliderLamp.IsEnabled   = (_lampBrightness > 0);
        TextboxLamp.IsEnabled  = (_lampBrightness > 0);
        if (_lampBrightness > 0)
        {
            SliderLamp.Value = _lampBrightness;
            TextboxLamp.Text = string.Format("{0:D1}", _lampBrightness);
        }

        RadioShutterClose.IsChecked = !_shutterOpen;
        RadioShutterOpen.IsChecked  =  _shutterOpen;   
    }


    /// <summary>
    /// Off is encoded as brightness 0 whatever the slider shows, matching the OFF text in
    /// SeqCmdLampShutter.GetEditorString.
    /// </summary>
    public void GetParameters(out int lampBrightness, out bool shutterOpen)
    {
        lampBrightness = 0;
        if (this.RadioLampOn.IsChecked == true)
        {
            lampBrightness = _lampBrightness;
        }

        shutterOpen = _shutterOpen;
    }


    private void RadioLampOff_Click(object sender, RoutedEventArgs e)
    {
        SliderLamp.IsEnabled = false;
        TextboxLamp.IsEnabled = false;
    }


    private void RadioLampOn_Click(object sender, RoutedEventArgs e)
    {
        SliderLamp.IsEnabled = true;
        TextboxLamp.IsEnabled = true;
    }


    /// <summary>
    /// ValueChanged can fire while InitializeComponent is still building the controls, when
    /// TextboxLamp may not exist yet; the guard skips those calls.
    /// </summary>
    private void SliderLamp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if ( !this.IsInitialized )
        {
            return;
        }

        _lampBrightness = (int)SliderLamp.Value;
        TextboxLamp.Text = string.Format("{0:D1}", _lampBrightness);
    }


    /// <summary>
    /// Return moves focus away, so LostFocus runs and checks the typed value.
    /// </summary>
    private void TextboxLamp_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            TextboxLamp.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }

    
    /// <summary>
    /// Accepts only whole numbers from 1 to 100 and moves the slider to them; anything else puts
    /// the slider's value back into the text box.
    /// </summary>
    private void TextboxLamp_LostFocus(object sender, RoutedEventArgs e)
    {
        if ( int.TryParse(TextboxLamp.Text, out _lampBrightness))
        {   // is int
            if ((_lampBrightness >= 1) && (100 >= _lampBrightness))
            {   // good value
                SliderLamp.Value = _lampBrightness;
                return;
            }
        }

        TextboxLamp.Text = string.Format("{0:D1}", (int)SliderLamp.Value);
    }


    private void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
        // Brightness is read from the slider, which LostFocus updates only with accepted values,
        // so a rejected entry never reaches the result.
        if (this.RadioLampOn.IsChecked == true)
        {
            _lampBrightness = (int)SliderLamp.Value;
        }
        else
        {
            _lampBrightness = 0;
        }

        _shutterOpen = (this.RadioShutterOpen.IsChecked == true);

        DialogResult = true;
        this.Close();
    }


    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        // DialogResult stays unset, so ShowDialog returns false and the caller keeps its old
        // values.
        this.Close();
    }

} // class
} // namespace
