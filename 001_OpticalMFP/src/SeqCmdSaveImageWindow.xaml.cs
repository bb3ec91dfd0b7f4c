/*
 * Dialog where the user picks the image path for Save Image, either as a sequence command or as a
 * direct action. The constructor chooses the owner and title from sequenceDialog and shows a
 * default path. SetParameters replaces that path, ButtonBrowse_Click may change it, and
 * GetParameters hands it back after ShowDialog returns. ButtonOk_Click asks before replacing an
 * existing file unless the browse dialog chose the name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Interop;
using Microsoft.Win32;
using System.IO;

namespace OpticalMFP
{
    /// <summary>
    /// Interaction logic for SeqCmdSaveImageWindow.xaml
    /// </summary>
    public partial class SeqCmdSaveImageWindow : Window
    {
        private string _imageFileName;
        private bool _fileChecked;

        public SeqCmdSaveImageWindow(Boolean sequenceDialog)
        {
            InitializeComponent();
            // The owner is set as a window handle through the interop helper rather than as a WPF
            // Window.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            if (sequenceDialog)
            {
                helper.Owner = G.GetMvWindow();
                Title = "Sequence Command Save Image";
            }
            else
            {
                helper.Owner = (new WindowInteropHelper(G.GetMainDlg())).Handle;
                Title = "Save Image";
            }

            _imageFileName = G.GetOptionFolder() + @"\Data\Image.png";
            TextboxFilename.Text = _imageFileName;
        }

        public void SetParameters(string imageFileName)
        {
            _imageFileName = imageFileName;
            TextboxFilename.Text = _imageFileName;
        }

        public void GetParameters(out string imageFileName)
        {
            imageFileName = _imageFileName;
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Image File Name";
            // Splits at the last backslash, so C:\Data\Image.png gives folder C:\Data\ and name
            // Image.png. With no backslash the index is -1, so the folder is empty and the whole
            // string becomes the name.
            saveFileDialog.InitialDirectory = _imageFileName.Substring(0, (_imageFileName.LastIndexOf(@"\") + 1));
            saveFileDialog.FileName = _imageFileName.Substring(_imageFileName.LastIndexOf(@"\") + 1);
            saveFileDialog.Filter = "BMP Files (*.bmp)|*.bmp|JPG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png";
            // Upper-casing first lets .png and .PNG both select filter 3; any other extension
            // leaves the dialog's default index.
            if (System.IO.Path.GetExtension(_imageFileName.ToUpper()) == ".BMP") saveFileDialog.FilterIndex = 1;
            if (System.IO.Path.GetExtension(_imageFileName.ToUpper()) == ".JPG") saveFileDialog.FilterIndex = 2;
            if (System.IO.Path.GetExtension(_imageFileName.ToUpper()) == ".PNG") saveFileDialog.FilterIndex = 3;

            if (saveFileDialog.ShowDialog() == true)
            {
                _imageFileName = saveFileDialog.FileName;
                TextboxFilename.Text = _imageFileName;
                // SaveFileDialog asks about overwriting by default, so this flag lets
                // ButtonOk_Click skip its own prompt.
                _fileChecked = true;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_fileChecked == false)
            {
                if (File.Exists(_imageFileName))
                {
                    if (MessageBox.Show("'" + _imageFileName + "' already exists.\n" + "Are you sure you want to replace it?",
                        "Camera/Positioner", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is not set here, so ShowDialog returns false and the caller keeps its
            // old path.
            Close();
        }
    }
}
