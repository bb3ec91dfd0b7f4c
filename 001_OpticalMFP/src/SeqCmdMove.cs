/*
 * A sequence command that steps the positioner once along one axis, in one direction, at one of
 * three step sizes. Its settings are edited through SeqCmdMoveWindow, described by
 * GetEditorString, written as text by GetFileString and read back by ParseCommandString.
 * RunSequenceMeasurement parses a saved parameter string and issues the move.
 */
namespace OpticalMFP
{
    using System;
    using OpticalMFP.Hardware;

    public class SeqCmdMove
    {
        public const int Id = 1;

        public static int HMeasurement = 0;
        public readonly int HSeqCmd;

        private int _axis;
        private bool _forward;
        private int _speed;

        protected MultiVu Mv;

		/// <summary>
		/// Busy-waits until the clock tick changes, then takes a new reading, cast to int, as
		/// HSeqCmd. The defaults are X, forward and slow.
		/// </summary>
		public SeqCmdMove()
        {
			DateTime TempDate = DateTime.Now;
			long TempTime = TempDate.Ticks;

			do
			{
				TempDate = DateTime.Now;
			} while (TempDate.Ticks == TempTime);		// wait for counter to advance & insure unique #

			TempDate = DateTime.Now;
			HSeqCmd = (int)TempDate.Ticks;

            _axis = PositionerBase.AXIS_X;
            _forward = true;
            _speed = PositionerBase.SPEED_SLOW;
        }

        public void SetParams(int axis, bool forward, int speed)
        {
            _axis = axis;
            _forward = forward;
            _speed = speed;
        }


        public void GetParams(out int axis, out bool forward, out int speed)
        {
            axis = _axis;
            forward = _forward;
            speed = _speed;
        }


		public static string GetMnemonicString()
			{
			return "OPM";
			}

		public static string GetToolbarString()
			{
			return "Move";
			}


		/// <summary>
		/// Returns 0 when the dialog is accepted and its values are copied in. It returns 1 when
		/// the dialog is cancelled or closed, leaving the settings unchanged.
		/// </summary>
		public int EditSeqCommand()
        {
            SeqCmdMoveWindow Dlg = null;
            bool? Result = false;

            Dlg = new SeqCmdMoveWindow(G.GetMvWindow());
            Dlg.SetParameters(_axis, _forward, _speed);
            Result = Dlg.ShowDialog();
            if (Result == true)
            {
                Dlg.GetParameters(out _axis, out _forward, out _speed);
            }
            else
            {
                return 1;
            }
            return 0;
        }



		/// <summary>
		/// A value matching no known constant adds nothing. For example, X, forward and slow give
		/// "Positioner Move: X Forward  Small step".
		/// </summary>
		public string GetEditorString()
			{
			string CommandString = "";

            CommandString = "Positioner Move: ";

            if (_axis == PositionerBase.AXIS_X)
            {
                CommandString += "X ";
            }
            if (_axis == PositionerBase.AXIS_Y)
            {
                CommandString += "Y ";
            }
            if (_axis == PositionerBase.AXIS_Z)
            {
                CommandString += "Z ";
            }

            if (_forward)
            {
                CommandString += "Forward  ";
            }
            if (!_forward)
            {
                CommandString += "Backward ";
            }

            if (_speed == PositionerBase.SPEED_SLOW)
            {
                CommandString += "Small step";
            }
            if (_speed == PositionerBase.SPEED_MED)
            {
                CommandString += "Medium step";
            }
            if (_speed == PositionerBase.SPEED_FAST)
            {
                CommandString += "Large step";
            }

            return CommandString;
			}


		
		/// <summary>
		/// Produces "OPM" followed by axis, direction and speed, separated by spaces, with
		/// direction written as 1 for forward and 0 for backward; this is the layout
		/// ParseCommandString reads.
		/// </summary>
		public string GetFileString()
			{
			string CommandString = "";

			CommandString = GetMnemonicString();

			CommandString += " " + string.Format("{0:D1}", _axis);
			CommandString += " " + string.Format("{0:D1}", Convert.ToInt32(_forward));
			CommandString += " " + string.Format("{0:D1}", _speed);

			return CommandString;
			}


		/// <summary>
		/// Needs exactly four parts, the mnemonic and three values, or returns 1 with nothing
		/// changed. A value that fails to parse becomes 0, and any nonzero direction means forward.
		/// </summary>
		public int ParseCommandString(string commandString)
        {
            string[] SubStrings;

            SubStrings = G.ParseCommandToSubstrings(commandString);

            if (SubStrings.Length != 4)
            {
                return 1;
            }

            int result;
            int.TryParse(SubStrings[1], out _axis);
            int.TryParse(SubStrings[2], out result);
            _forward = result != 0;
            int.TryParse(SubStrings[3], out _speed);

            return 0;
        }


		public int RunSequenceMeasurement(
			string paramString
			)
			{
			string CommandString;

			// paramString holds only the three values, so the mnemonic is added to make the four
			// parts the parser expects. The parse result is not checked, so with a wrong count the
			// move uses the settings already held.
			CommandString = GetMnemonicString() + " " + paramString;

			ParseCommandString(CommandString);

            if (_axis == PositionerBase.AXIS_X)
            {
                G.GetPositioner().MoveX(_forward, _speed);
            }
            if (_axis == PositionerBase.AXIS_Y)
            {
                G.GetPositioner().MoveY(_forward, _speed);
            }
            if (_axis == PositionerBase.AXIS_Z)
            {
                G.GetPositioner().MoveZ(_forward, _speed);
            }
			
            // Called after the move for every axis value, and the method always returns 0.
            G.GetMv().SetHoldoffState(-1);

			return 0;
			}

     	}	// class SeqCmdMove
}
