/*
 * A WPF dialog for editing camera image parameters, which also switches a lamp and a shutter. It
 * keeps one _camParam record that sliders, text boxes, the exposure combo box, defaults and .csf
 * files all write into. Each edit is passed on through G.GetProcess().SetCameraParams while
 * _enableSend is true. UpdateSliders clears that flag while it pushes _camParam into the controls,
 * so one change is not sent once per control. Closing only hides the window, so the same instance
 * and its state are reused each time it is shown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using System.IO;

namespace OpticalMFP
{
	public partial class AdvancedWindow : Window
	{
		// Construction -------------------------------------------------------
		public AdvancedWindow(IntPtr mvWindowHandle)
		{
			this.InitializeComponent();
			WindowInteropHelper wih = new WindowInteropHelper(this);
			wih.Owner = mvWindowHandle;
			// On a UEYE camera, the item at index 7 is removed from the exposure combo box;
			// ComboboxExposureIndexToMilliSecs maps that index to 0 ms.
			if (G.GetCameraType() == G.UEYE)
				ComboboxExposure.Items.RemoveAt(7);
			_lampBrightness = 5;
			RadioLampOff.IsChecked = true;
			RadioLampOn.IsChecked = false;
			SliderLamp.IsEnabled = false;
			TextboxLamp.IsEnabled = false;
			// This fires SliderLamp_ValueChanged, but _dialogInitialized is still false, so the
			// lamp is not driven during construction.
			SliderLamp.Value = _lampBrightness;
			TextboxLamp.Text = String.Format("{0:D1}", _lampBrightness);
			RadioShutterClose.IsChecked = true;
			RadioShutterOpen.IsChecked = false;
			// The lamp and shutter controls stay disabled until Initialize sets _lampShutterOk and
			// the next render applies it.
			GroupboxLampShutter.IsEnabled = false;
			// From here on, slider events write into _camParam and the lamp; before this, values
			// set by InitializeComponent and the lines above are ignored.
			_dialogInitialized = true;
			_enableSend = true;
		}

		// Functions ----------------------------------------------------------
		public void SetParams(CameraParameters camParam)
		{
			// checkSelect receives the camera defaults so the incoming values can be compared with
			// them below.
			CameraParameters			checkSelect = new CameraParameters();
			_camParam.Exposure = camParam.Exposure;
			_camParam.Brightness = camParam.Brightness;
			_camParam.Contrast = camParam.Contrast;
			_camParam.Gain = camParam.Gain;
			_camParam.Gamma = camParam.Gamma;
			_camParam.Red = camParam.Red;
			_camParam.Green = camParam.Green;
			_camParam.Blue = camParam.Blue;
			// Marks that real parameters have arrived; the Closing handler saves settings only
			// when this is set.
			_paramSet = true;

			G.GetCamera().GetDefaultParams(ref checkSelect);
			// When the values do not match the defaults, TextboxSettings keeps whatever file name
			// it last showed.
			if (checkSelect.Equals(_camParam))
				TextboxSettings.Text = "Default";

			// The controls are refreshed with sending suppressed, so adopting the caller's
			// parameters does not send them back.
			UpdateSliders();
		}

		public void UpdateExecutionState(int executionState)
		{
			_executionState = executionState;
			// The redraw is queued on the window's dispatcher rather than done directly, so the
			// window is only touched from its own UI thread.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
			    (Action)(() => { this.InvalidateVisual(); }));
		}

		public void Initialize()
		{
			// The lamp/shutter group is enabled only on the next render, through OnRender and
			// EnableControls.
			_lampShutterOk = true;
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
			    (Action)(() => { this.InvalidateVisual(); }));
		}

		// Framework Events ---------------------------------------------------
		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			// Rendering is used as the place where control enabling follows the flags that
			// Initialize and UpdateExecutionState set.
			EnableControls();
		}

		private void AdvancedWindow_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		private void ComboboxExposure_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int					index;
			index = ComboboxExposure.SelectedIndex;
			// There is no _dialogInitialized guard here; an index of -1 (no selection) maps to the
			// 60 ms fallback.
			_camParam.Exposure = ComboboxExposureIndexToMilliSecs(index);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void SliderBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			// The slider clamps to its own range, so a typed or loaded value outside it reaches
			// _camParam clamped when this event fires.
			_camParam.Brightness = (int)SliderBrightness.Value;
			TextboxBrightness.Text = String.Format("{0:D1}", _camParam.Brightness);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		/// <summary>
		/// Return moves focus to the next control, which fires LostFocus and commits the typed
		/// value.
		/// </summary>
		private void TextboxBrightness_PreviewKeyUp(object sender, KeyEventArgs e)			// 20090129
		{
			if (e.Key == Key.Return)
				TextboxBrightness.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxBrightness_LostFocus(object sender, RoutedEventArgs e)
		{
			int			brightness;
			// An unparsable entry restores the last good value instead of changing the parameter.
			if (Int32.TryParse(TextboxBrightness.Text, out brightness))
				_camParam.Brightness = brightness;
			else
				TextboxBrightness.Text = String.Format("{0:D1}", _camParam.Brightness);
			// Setting the slider raises SliderBrightness_ValueChanged, which sends the value and
			// rewrites the text. If the slider already holds that value, no event fires and
			// nothing is sent. The contrast, gain, gamma, red, green and blue handlers below
			// follow the same pattern.
			SliderBrightness.Value = _camParam.Brightness;
		}

		private void SliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Contrast = (int)SliderContrast.Value;
			TextboxContrast.Text = String.Format("{0:D1}", _camParam.Contrast);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxContrast_PreviewKeyUp(object sender, KeyEventArgs e)			// 20090129
		{
			if (e.Key == Key.Return)
				TextboxContrast.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxContrast_LostFocus(object sender, RoutedEventArgs e)
		{
			int			contrast;
			if (Int32.TryParse(TextboxContrast.Text, out contrast))
				_camParam.Contrast = contrast;
			else
				TextboxContrast.Text = String.Format("{0:D1}", _camParam.Contrast);
			SliderContrast.Value = _camParam.Contrast;
		}

		private void SliderGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Gain = (int)SliderGain.Value;
			TextboxGain.Text = String.Format("{0:D1}", _camParam.Gain);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxGain_PreviewKeyUp(object sender, KeyEventArgs e)				// 20090129
		{
			if (e.Key == Key.Return)
				TextboxGain.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxGain_LostFocus(object sender, RoutedEventArgs e)
		{
			int			gain;
			if (Int32.TryParse(TextboxGain.Text, out gain))
				_camParam.Gain = gain;
			else
				TextboxGain.Text = String.Format("{0:D1}", _camParam.Gain);
			SliderGain.Value = _camParam.Gain;
		}
		
		private void SliderGamma_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Gamma = (int)SliderGamma.Value;
			TextboxGamma.Text = String.Format("{0:D1}", _camParam.Gamma);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxGamma_PreviewKeyUp(object sender, KeyEventArgs e)				// 20090129
		{
			if (e.Key == Key.Return)
				TextboxGamma.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxGamma_LostFocus(object sender, RoutedEventArgs e)
		{
			int			gamma;
			if (Int32.TryParse(TextboxGamma.Text, out gamma))
				_camParam.Gamma = gamma;
			else
				TextboxGamma.Text = String.Format("{0:D1}", _camParam.Gamma);
			SliderGamma.Value = _camParam.Gamma;
		}

		private void SliderRed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Red = (int)SliderRed.Value;
			TextboxRed.Text = String.Format("{0:D1}", _camParam.Red);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxRed_PreviewKeyUp(object sender, KeyEventArgs e)					// 20090129
		{
			if (e.Key == Key.Return)
				TextboxRed.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxRed_LostFocus(object sender, RoutedEventArgs e)
		{
			int			red;
			if (Int32.TryParse(TextboxRed.Text, out red))
				_camParam.Red = red;
			else
				TextboxRed.Text = String.Format("{0:D1}", _camParam.Red);
			SliderRed.Value = _camParam.Red;
		}

		private void SliderGreen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Green = (int)SliderGreen.Value;
			TextboxGreen.Text = String.Format("{0:D1}", _camParam.Green);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxGreen_PreviewKeyUp(object sender, KeyEventArgs e)				// 20090129
		{
			if (e.Key == Key.Return)
				TextboxGreen.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxGreen_LostFocus(object sender, RoutedEventArgs e)
		{
			int			green;
			if (Int32.TryParse(TextboxGreen.Text, out green))
				_camParam.Green = green;
			else
				TextboxGreen.Text = String.Format("{0:D1}", _camParam.Green);
			SliderGreen.Value = _camParam.Green;
		}

		private void SliderBlue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)														// 20080602
				return;

			_camParam.Blue = (int)SliderBlue.Value;
			TextboxBlue.Text = String.Format("{0:D1}", _camParam.Blue);
			if (_enableSend)																// 20080901
				G.GetProcess().SetCameraParams(_camParam);
		}

		private void TextboxBlue_PreviewKeyUp(object sender, KeyEventArgs e)				// 20090129
		{
			if (e.Key == Key.Return)
				TextboxBlue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxBlue_LostFocus(object sender, RoutedEventArgs e)
		{
			int			blue;
			if (Int32.TryParse(TextboxBlue.Text, out blue))
				_camParam.Blue = blue;
			else
				TextboxBlue.Text = String.Format("{0:D1}", _camParam.Blue);
			SliderBlue.Value = _camParam.Blue;
		}

		private void ButtonDefault_Click(object sender, RoutedEventArgs e)
		{
			// The defaults overwrite every field of _camParam. UpdateSliders suppresses sending,
			// so the new set is sent once on the next line.
			G.GetCamera().GetDefaultParams(ref _camParam);
			UpdateSliders();
			G.GetProcess().SetCameraParams(_camParam);
			
			TextboxSettings.Text = "Default";
		}

		private void ButtonLoadSettings_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog          dlg = new OpenFileDialog();
			dlg.Title = "Load Camera Settings";
			dlg.InitialDirectory = G.GetOptionFolder();
			// "Default" is a label rather than a file, so it is not offered as the file name.
			if (TextboxSettings.Text != "Default")										// 20081030
				dlg.FileName = TextboxSettings.Text;
			dlg.DefaultExt = ".csf";
			dlg.Filter = "Camera Settings Files (*.csf)|*.csf";
			dlg.FilterIndex = 1;
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog() == true)
			{
				// Values missing from the file keep their current setting; the result is sent
				// before UpdateSliders mirrors it in the controls.
				LoadCameraSettingsFromFile(dlg.FileName);
				G.GetProcess().SetCameraParams(_camParam);
				UpdateSliders();
				TextboxSettings.Text = dlg.SafeFileName;
			}
		}

		private void ButtonSaveSettings_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog          dlg = new SaveFileDialog();
			dlg.Title = "Save Camera Settings";
			dlg.InitialDirectory = G.GetOptionFolder();
			if (TextboxSettings.Text != "Default")										// 20081030
				dlg.FileName = TextboxSettings.Text;
			dlg.DefaultExt = ".csf";
			dlg.Filter = "Camera Settings Files (*.csf)|*.csf";
			dlg.FilterIndex = 1;
			// CheckFileExists is off so that a new file name can be chosen.
			dlg.CheckFileExists = false;
			if (dlg.ShowDialog() == true)
			{
				// The folder the user chose is checked; GetOptionFolder is upper case.
				if (string.Compare(Path.GetDirectoryName(dlg.FileName), G.GetOptionFolder(), true) != 0)	// 20081030
				{
					MessageBox.Show("File must be saved into folder '" + G.GetOptionFolder() + "'", 
					                "Camera/Positioner", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				SaveCameraSettingsToFile(dlg.FileName);
				TextboxSettings.Text = dlg.SafeFileName;
			}
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void RadioLampOff_Click(object sender, RoutedEventArgs e)
		{
			if (_enableSend)
				G.GetLampShutter().SetLamp(0);
			SliderLamp.IsEnabled = false;
			TextboxLamp.IsEnabled = false;
		}

		private void RadioLampOn_Click(object sender, RoutedEventArgs e)
		{
			// Turning the lamp on restores the last brightness the slider or text box held.
			if (_enableSend)
				G.GetLampShutter().SetLamp(_lampBrightness);
			SliderLamp.IsEnabled = true;
			TextboxLamp.IsEnabled = true;
		}

		private void SliderLamp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_dialogInitialized)
				return;
			_lampBrightness = (int)SliderLamp.Value;
			TextboxLamp.Text = String.Format("{0:D1}", _lampBrightness);
			if (_enableSend)
			{
				// While the lamp is off, slider moves only update _lampBrightness and are applied
				// when On is clicked.
				if (RadioLampOn.IsChecked == true)
					G.GetLampShutter().SetLamp(_lampBrightness);
			}
		}

		private void TextboxLamp_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				TextboxLamp.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		private void TextboxLamp_LostFocus(object sender, RoutedEventArgs e)
		{
			// Only 1 to 100 is accepted: "150" parses but falls through and reverts to the slider
			// value. TryParse writes straight into _lampBrightness and stores 0 on failure, so the
			// field is reset below.
			if (Int32.TryParse(TextboxLamp.Text, out _lampBrightness))
				if (_lampBrightness >= 1 && _lampBrightness <= 100)
				{
					// This raises SliderLamp_ValueChanged, which sends the brightness if the lamp
					// is on.
					SliderLamp.Value = _lampBrightness;
					return;
				}
			_lampBrightness = (int)SliderLamp.Value;
			TextboxLamp.Text = String.Format("{0:D1}", (int)SliderLamp.Value);
		}

		private void RadioShutterClose_Click(object sender, RoutedEventArgs e)
		{
			if (_enableSend)
				G.GetProcess().OpenShutter(false);
		}

		private void RadioShutterOpen_Click(object sender, RoutedEventArgs e)
		{
			if (_enableSend)
				G.GetProcess().OpenShutter(true);
		}

		// Functions ----------------------------------------------------------
		private void EnableControls()
		{
			GroupboxLampShutter.IsEnabled = _lampShutterOk;
		}

		private void UpdateSliders()
		{
			// Setting control values raises the change handlers; with _enableSend false they only
			// update _camParam and the text boxes without sending. Sliders may clamp a value, and
			// that clamped value is written back into _camParam.
			_enableSend = false;
			// Exposure is snapped to a combo entry: 100 ms gives index 2, and if the index
			// changes, the selection handler stores 125 ms back into _camParam. If the index is
			// unchanged, no event fires and the exact value stays.
			ComboboxExposure.SelectedIndex = MilliSecsToComboboxExposureIndex(_camParam.Exposure);
			SliderBrightness.Value = _camParam.Brightness;
			SliderContrast.Value = _camParam.Contrast;
			SliderGain.Value = _camParam.Gain;
			SliderGamma.Value = _camParam.Gamma;
			SliderRed.Value = _camParam.Red;
			SliderGreen.Value = _camParam.Green;
			SliderBlue.Value = _camParam.Blue;
			TextboxBrightness.Text = String.Format("{0:D1}", _camParam.Brightness);
			TextboxContrast.Text = String.Format("{0:D1}", _camParam.Contrast);
			TextboxGain.Text = String.Format("{0:D1}", _camParam.Gain);
			TextboxGamma.Text = String.Format("{0:D1}", _camParam.Gamma);
			TextboxRed.Text = String.Format("{0:D1}", _camParam.Red);
			TextboxGreen.Text = String.Format("{0:D1}", _camParam.Green);
			TextboxBlue.Text = String.Format("{0:D1}", _camParam.Blue);
			_enableSend = true;
			
		}

		private void LoadCameraSettingsFromFile(string settingsFileName)
		{
			StreamReader        sr = null;
			sr = File.OpenText(settingsFileName);
			// Each line is upper-cased and stripped of spaces, so "Gain = 12" becomes "GAIN=12"
			// and yields 12. Lines matching no key are skipped.
			while (true)
			{
				string str = sr.ReadLine();
				if (str == null)
					break;
				str = str.ToUpper();													// 20081030
				str = str.Replace(" ", "");												// Remove all ' '
				if (str.StartsWith("EXPOSURE="))										// 20090506 Remove all ' ' Included
					Int32.TryParse(str.Substring(9), out _camParam.Exposure);
				if (str.StartsWith("BRIGHTNESS="))
					Int32.TryParse(str.Substring(11), out _camParam.Brightness);
				if (str.StartsWith("CONTRAST="))
					Int32.TryParse(str.Substring(9), out _camParam.Contrast);
				if (str.StartsWith("GAIN="))
					Int32.TryParse(str.Substring(5), out _camParam.Gain);
				if (str.StartsWith("GAMMA="))
					Int32.TryParse(str.Substring(6), out _camParam.Gamma);
				if (str.StartsWith("RED="))
					Int32.TryParse(str.Substring(4), out _camParam.Red);
				if (str.StartsWith("GREEN="))
					Int32.TryParse(str.Substring(6), out _camParam.Green);
				if (str.StartsWith("BLUE="))
					Int32.TryParse(str.Substring(5), out _camParam.Blue);
			}
			sr.Close();
		}

		private void SaveCameraSettingsToFile(string settingsFileName)
		{
			StreamWriter        sw = null;

			sw = File.CreateText(settingsFileName);
			// Each line is written as Key=value, in the form LoadCameraSettingsFromFile reads back
			// regardless of case.
			sw.WriteLine("Exposure=" + String.Format("{0:D1}", _camParam.Exposure));
			sw.WriteLine("Brightness=" + String.Format("{0:D1}", _camParam.Brightness));
			sw.WriteLine("Contrast=" + String.Format("{0:D1}", _camParam.Contrast));
			sw.WriteLine("Gain=" + String.Format("{0:D1}", _camParam.Gain));
			sw.WriteLine("Gamma=" + String.Format("{0:D1}", _camParam.Gamma));
			sw.WriteLine("Red=" + String.Format("{0:D1}", _camParam.Red));
			sw.WriteLine("Green=" + String.Format("{0:D1}", _camParam.Green));
			sw.WriteLine("Blue=" + String.Format("{0:D1}", _camParam.Blue));

			sw.Flush();
			sw.Close();
		}

		private int MilliSecsToComboboxExposureIndex(int milliSecs)
		{
			// Each later test overrides the earlier ones, so the smallest matching threshold wins.
			// For example, 400 gives 0, 30 gives 4 (below 45 but not below 22), 0 gives 7, and any
			// negative value gives 6.
			int						index = 0;
			if (milliSecs < 375)
				index = 1;
			if (milliSecs < 187)
				index = 2;
			if (milliSecs < 92)
				index = 3;
			if (milliSecs < 45)
				index = 4;
			if (milliSecs < 22)
				index = 5;
			if (milliSecs < 11)
				index = 6;
			if (milliSecs ==0)
				index = 7;
			return(index);
		}

		private int ComboboxExposureIndexToMilliSecs(int index)
		{
			// Any index outside 0 to 7, including -1 for no selection, falls back to 60 ms.
			int						milliSecs = 60;
			if (index == 0)
				milliSecs = 500;
			if (index == 1)
				milliSecs = 250;
			if (index == 2)
				milliSecs = 125;
			if (index == 3)
				milliSecs = 60;
			if (index == 4)
				milliSecs = 30;
			if (index == 5)
				milliSecs = 15;
			if (index == 6)
				milliSecs = 8;
			if (index == 7)
				milliSecs = 0;
			return(milliSecs);
		}

		// Events -------------------------------------------------------------
		private void AdvancedWindow_Closing(object sender, CancelEventArgs e)
		{
			// Settings are stored only after SetParams has supplied real values, not for a window
			// that was opened and closed without them.
			if (_paramSet)																	// 20081103
				G.SaveCameraSettings(_camParam);
			// Cancelling the close and hiding the window keeps this instance, with its parameters
			// and lamp state, for the next time it is shown.
			e.Cancel = true;
			this.Hide();
		}


		// Members -----------------------------------------------------------
		private bool				_enableSend;										// 20080901
		/// <summary>
		/// Set as the constructor's last steps; until then, slider change events are ignored.
		/// </summary>
		private bool				_dialogInitialized;
		/// <summary>
		/// Set by Initialize; EnableControls copies it to the lamp/shutter group on render.
		/// </summary>
		private bool				_lampShutterOk;
		private bool				_paramSet;
		int							_executionState;
		/// <summary>
		/// The working parameter set, shared by every handler and by the file load and save
		/// methods.
		/// </summary>
		private CameraParameters	_camParam;
		/// <summary>
		/// The lamp level from 1 to 100 in the text box, kept while the lamp is off so that turning
		/// it on restores it.
		/// </summary>
		private int					_lampBrightness;

	}
}
