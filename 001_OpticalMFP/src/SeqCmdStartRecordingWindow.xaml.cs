/*
 * Dialog for the video file name and the frames-per-minute rate of Start Recording, either as a
 * sequence command or as a direct action. The constructor picks the owner and title from
 * sequenceDialog and shows a default path. SetParameters fills both text boxes, and the browse
 * handler may replace the path. ButtonOk_Click checks for overwrite and validates the rate before
 * accepting. GetParameters returns both values after ShowDialog, with the rate read from its text
 * box only when OK succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using System.IO;

namespace OpticalMFP
{
    /// <summary>
    /// Interaction logic for SeqCmdStartRecordingWindow.xaml
    /// </summary>
    public partial class SeqCmdStartRecordingWindow : Window
    {
        private string _videoFileName;
        private int _framesPerMin;
        private bool _fileChecked;

        public SeqCmdStartRecordingWindow(Boolean sequenceDialog)
        {
            InitializeComponent();
            WindowInteropHelper helper = new WindowInteropHelper(this);
            if (sequenceDialog)
            {
                helper.Owner = G.GetMvWindow();
                Title = "Sequence Command Start Recording";
            }
            else
            {
                helper.Owner = (new WindowInteropHelper(G.GetMainDlg())).Handle;
                Title = "Start Recording";
            }

            _videoFileName = G.GetOptionFolder() + @"\Data\Video.avi";
            TextboxFilename.Text = _videoFileName;
        }

        public void SetParameters(string fileName, int framesPerMin)
        {
            _videoFileName = fileName;
            _framesPerMin = framesPerMin;
            TextboxFilename.Text = _videoFileName;
            TextboxFramerate.Text = String.Format("{0:D1}", _framesPerMin);
        }

        public void GetParameters(out string fileName, out int frameRate)
        {
            fileName = _videoFileName;
            frameRate = _framesPerMin;
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Video File Name";
            // Folder and name are split at the last backslash; with none, the folder is empty and
            // the whole string becomes the name.
            saveFileDialog.InitialDirectory = _videoFileName.Substring(0, (_videoFileName.LastIndexOf(@"\") + 1));
            saveFileDialog.FileName = _videoFileName.Substring(_videoFileName.LastIndexOf(@"\") + 1);
            saveFileDialog.Filter = "AVI Video File (*.avi)|*.avi";
            saveFileDialog.FilterIndex = 1;

            if (saveFileDialog.ShowDialog() == true)
            {
                _videoFileName = saveFileDialog.FileName;
                TextboxFilename.Text = _videoFileName;
                // The save dialog's own overwrite prompt has already run, so OK does not ask
                // again.
                _fileChecked = true;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_fileChecked == false)
            {
                if (File.Exists(_videoFileName))
                {
                    if (MessageBox.Show("'" + _videoFileName + "' already exists.\n" + "Are you sure you want to replace it?",
                        "Camera/Positioner", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            int cVal;
            // A failed parse leaves cVal at 0, so text such as abc or an empty box fails the range
            // test below.
            int.TryParse(TextboxFramerate.Text, out cVal);
            // 600 per minute is 10 frames per second; 600 is accepted, while 601 is refused and
            // the dialog stays open.
            if (cVal < 1 || cVal > 600)
            {
                MessageBox.Show("Frame Rate must be between 1 and 600 frames per minute.",
                    "Camera/Positioner", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }
            _framesPerMin = cVal;

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so
            // EditSeqCommand keeps the old values.
            Close();
        }
    }
}
