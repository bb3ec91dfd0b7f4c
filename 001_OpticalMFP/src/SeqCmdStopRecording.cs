/*
 * Sequence command with no parameters that stops the current recording through the main dialog,
 * then lets holdoff enter its safe state.
 */
using System;

namespace OpticalMFP
{
    public class SeqCmdStopRecording
    {
        public const int Id = 4;
        public static int HMeasurement = 0;   // handle for this measurement
        public readonly int HSeqCmd;

        //translatable strings
        const string MnemonicString = "OPXR";
        const string ToolbarString = "Stop Recording";
        const string EditorString = "Camera: Stop Recording";

        protected MultiVu Mv;

        public SeqCmdStopRecording()
        {
            //get a random handle
            long time1 = DateTime.Now.Ticks;
            while (DateTime.Now.Ticks == time1) ;
            HSeqCmd = (int)DateTime.Now.Ticks;
        }

        public void SetParams()
        {
        }

        public void GetParams()
        {
        }

        public static string GetMnemonicString()
        {
            return MnemonicString;
        }

        public static string GetToolbarString()
        {
            return ToolbarString;
        }

        /// <summary>
        /// There is nothing to edit, so no dialog opens and the edit is always accepted.
        /// </summary>
        public int EditSeqCommand()
        {

            return 0;
        }

        public string GetEditorString()
        {
            return EditorString;
        }

        public string GetFileString()
        {
            // The trailing 0 fills the one parameter slot, so the saved line splits into two
            // substrings and passes the check in ParseCommandString.
            return GetMnemonicString() + " 0";
        }

        public int ParseCommandString(string commandString)
        {
            string[] commands = G.ParseCommandToSubstrings(commandString);
            if (commands.Length != 2) return (1);

            return 0;
        }

        public int RunSequenceMeasurement(string paramString)
        {
            String pString = GetMnemonicString() + " " + paramString;
            // The parse result is not used; StopRecording runs whether or not the line has two
            // parts.
            ParseCommandString(pString);

            G.GetMainDlg().StopRecording();

            G.GetMv().SetHoldoffState(-1);  // let holdoff enter safe state

            return (0);
        }
    }
}
