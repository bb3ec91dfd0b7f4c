/*
 * Sequence command that starts recording a video file at a rate given in frames per minute. The
 * file name and rate come from defaults, SetParams, the SeqCmdStartRecordingWindow dialog opened
 * by EditSeqCommand, or ParseCommandString. GetFileString writes them as the sequence line.
 * RunSequenceMeasurement parses that line's parameter text again before calling the main dialog's
 * StartRecording. SeqCmdStopRecording ends the recording by calling StopRecording.
 */
using System;
using System.Windows;

namespace OpticalMFP
{
    public class SeqCmdStartRecording
    {
        public const int Id = 3;
        public static int HMeasurement = 0;   // handle for this measurement
        public readonly int HSeqCmd;

        //translatable strings
        const string MnemonicString = "OPSR";
        const string ToolbarString = "Start Recording";
        const string EditorString = "Camera: Start Recording ";

        string _videoFileName;
        int _framesPerMin;

        protected MultiVu Mv;

        public SeqCmdStartRecording()
        {
            //get a random handle
            long time1 = DateTime.Now.Ticks;
            while (DateTime.Now.Ticks == time1) ;
            // Same handle scheme as the other commands: wait for the tick count to change, then
            // narrow it to int.
            HSeqCmd = (int)DateTime.Now.Ticks;

            _videoFileName = G.GetOptionFolder() + @"\Data\Video.avi";
            // 0 lies below the 1 to 600 range that the dialog accepts on OK.
            _framesPerMin = 0;
        }

        public void SetParams(String videoFileName, int framesPerMin)
        {
            _videoFileName = videoFileName;
            _framesPerMin = framesPerMin;
        }

        public void GetParams(out String videoFileName, out int framesPerMin)
        {
            videoFileName = _videoFileName;
            framesPerMin = _framesPerMin;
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
            SeqCmdStartRecordingWindow win = null;
            Boolean? result = false;

            win = new SeqCmdStartRecordingWindow(true);
            win.SetParameters(_videoFileName, _framesPerMin);
            result = win.ShowDialog();
            if (result == true)
            {
                win.GetParameters(out _videoFileName, out _framesPerMin);
                // Shown only after the edit is accepted, as a reminder to pair this command with a
                // Stop Recording command.
                MessageBox.Show("Note: To prevent excessive use of disk space, insure your Sequence includes a 'Stop Recording' command.",
                    "Camera/Positioner", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            if (result != true) return 1;
            return 0;

        }

        public string GetEditorString()
        {
            return EditorString + "'" + _videoFileName + "', " + String.Format("{0:D1}",_framesPerMin);
        }

        public string GetFileString()
        {
            // "{0:D1}" writes the rate with at least one digit, so C:\Data\Video.avi at 30 frames
            // per minute gives OPSR "C:\Data\Video.avi" 30.
            return GetMnemonicString() + " \"" + _videoFileName + "\" " + String.Format("{0:D1}",_framesPerMin);
        }

        public int ParseCommandString(string commandString)
        {
            string[] commands = G.ParseCommandToSubstrings(commandString);
            if (commands.Length != 3) return (1);

            _videoFileName = commands[1];
            // Convert.ToInt32 throws FormatException if the third substring is not a number.
            _framesPerMin = Convert.ToInt32(commands[2]);

            return 0;
        }

        public int RunSequenceMeasurement(string paramString)
        {
            String pString = GetMnemonicString() + " " + paramString;
            ParseCommandString(pString);

            G.GetMainDlg().StartRecording(_videoFileName, _framesPerMin);

            G.GetMv().SetHoldoffState(-1);  // let holdoff enter safe state

            return (0);
        }
    }
}
