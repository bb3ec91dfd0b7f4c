/*
 * Sequence command that saves the current image to a file. The path lives in _imageFileName. It
 * starts as a default under the option folder and can be changed by SetParams, by EditSeqCommand
 * through SeqCmdSaveImageWindow, or by ParseCommandString. GetFileString writes the line stored in
 * a sequence. RunSequenceMeasurement parses that line's parameter text again before calling the
 * main dialog's SaveImage, so each run uses the path from the line it is given.
 */
using System;
using System.Windows;

namespace OpticalMFP
{
    public class SeqCmdSaveImage
    {
        public const int Id = 2;
        public static int HMeasurement = 0;   // handle for this measurement
        public readonly int HSeqCmd;

        //translatable strings
        const string MnemonicString = "OPSI";
        const string ToolbarString = "Save Image";
        const string EditorString = "Camera: Save Image ";

        string _imageFileName;

        protected MultiVu Mv;

        /// <summary>
        /// Spins until the tick count changes, then narrows the new count to int, so two commands
        /// built in a row get different handles.
        /// </summary>
        public SeqCmdSaveImage()
        {
            //get a random handle
            long time1 = DateTime.Now.Ticks;
            while (DateTime.Now.Ticks == time1) ;
            HSeqCmd = (int)DateTime.Now.Ticks;

            _imageFileName = G.GetOptionFolder() + @"\Data\Image.png";
        }

        public void SetParams(string imageFileName)
        {
            _imageFileName = imageFileName;
        }

        public void GetParams(out string imageFileName)
        {
            imageFileName = _imageFileName;
        }

        public static string GetMnemonicString()
        {
            return MnemonicString;
        }

        public static string GetToolbarString()
        {
            return ToolbarString;
        }

        public int EditSeqCommand()
        {
            SeqCmdSaveImageWindow win = null;
            Boolean? result = false;

            win = new SeqCmdSaveImageWindow(true);
            win.SetParameters(_imageFileName);
            result = win.ShowDialog();
            // The path changes only when the dialog returns true; any other result leaves it as it
            // was and yields 1, while acceptance yields 0.
            if (result == true) win.GetParameters(out _imageFileName);

            if (result != true) return 1;
            return 0;

        }

        public string GetEditorString()
        {
            return EditorString + "'" + _imageFileName + "'";
        }

        public string GetFileString()
        {
            // A path C:\Data\Image.png gives OPSI "C:\Data\Image.png", which ParseCommandString
            // must split into exactly two substrings.
            return GetMnemonicString() + " \"" + _imageFileName + "\"";
        }

        public int ParseCommandString(string commandString)
        {
            string[] commands = G.ParseCommandToSubstrings(commandString);
            if (commands.Length != 2) return (1);

            _imageFileName = commands[1];

            return 0;
        }

        public int RunSequenceMeasurement(string paramString)
        {
            String pString = GetMnemonicString() + " " + paramString;
            // If this parse fails, _imageFileName keeps its earlier value and SaveImage still runs
            // with it.
            ParseCommandString(pString);

            G.GetMainDlg().SaveImage(_imageFileName);

            G.GetMv().SetHoldoffState(-1);  // let holdoff enter safe state

            return (0);
        }
    }
}
