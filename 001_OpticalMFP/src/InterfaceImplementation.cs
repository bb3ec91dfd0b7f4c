using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using OpticalMFP.Hardware;
using Can = OpticalMFP.Hardware.Can;
using System.Windows.Interop;
using MultiVuLib;

namespace OpticalMFP
{
    /// <summary>
    /// Exposed to COM with a fixed GUID so the host can create this class by that GUID.
    /// ClassInterfaceType.None means callers reach it only through IWpfOptionInterface. Changing
    /// the GUID breaks any existing COM registration of the option.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("30F8EEE1-26A2-42A9-BB40-461AB16FB245")]
    public class InterfaceImplementation : IWpfOptionInterface
    {
        #region MultiVu
        // Pointers to the hardware, either simulated or real.
        protected static MultiVu Mv;
        protected static MainWindow MainDlg;
        protected static AdvancedWindow AdvancedDlg;
        protected static CalcResolutionWindow CalcResolutionDlg;
        protected static ChangeCapsuleWindow ChangeCapsuleDlg;
        protected static PositionerWindow PositionerDlg;
        // Pointer to the background process.
        protected static BackgroundProcess Background;                
        protected static CameraBase Camera;
        protected static PositionerBase Positioner;
        protected static LampShutterBase LampShutter;
        protected static BRTBase BRT;
        protected static VLBase VL;
        protected static PpmsBase Ppms;
        #endregion
        #region Option
        /// <summary>
        /// This is the handle to this Option, as assigned by MultiVu.
        /// </summary>
        private static int _hOption;

        /// <summary>
        /// This is the int MultiVu platform.
        /// 1 = Ppms.
        /// 2 = Dynacool.
        /// 3 = Mpms3.
        /// 4 = Versalab.
        /// </summary>
        private static int _mvType;
        /// <summary>
        /// This is the MultiVu mainWindow handle.
        /// </summary>
        private static IntPtr _mvWindowHandle;

        /// <summary>
        /// This is the menu ID assigned by MultiVu to our Control Panel menu item.
        /// </summary>
        private int _mainDialogId;

        /// <summary>
        /// This is the menu ID assigned by MultiVu to our About box menu item.
        /// </summary>
        private int _helpAboutId;

        /// <summary>
        /// This is the menu ID assigned by MultiVu to our Calculate Resolution window menu item.
        /// </summary>
        private int _calculateResolutionId;

        /// <summary>
        /// This is the menu ID assigned by MultiVu to our Positioner Console window menu item.
        /// </summary>
        private int _positionerDialogId;

        /// <summary>
        /// This is the current instance of our SeqCmdMove.
        /// </summary>
        private SeqCmdMove _seqCmdMove;

        /// <summary>
        /// This is the current instance of our SeqCmdLampShutter.
        /// </summary>
        private SeqCmdLampShutter _seqCmdLampShutter;

        /// <summary>
        /// This is the current instance of our SeqCmdSaveImage.
        /// </summary>
        private SeqCmdSaveImage _seqCmdSaveImage;

        /// <summary>
        /// This is the current instance of our SeqCmdStartRecording.
        /// </summary>
        private SeqCmdStartRecording _seqCmdStartRecording;

        /// <summary>
        /// This is the current instance of our SeqCmdStopRecording.
        /// </summary>
        private SeqCmdStopRecording _seqCmdStopRecording;

        /// <summary>
        /// This is a list of all the SeqCmdMove objects currently loaded.
        /// </summary>
        private readonly List<SeqCmdMove> _seqCmdMoveList = new List<SeqCmdMove>();

        /// <summary>
        /// This is a list of all the SeqCmdLampShutter objects currently loaded.
        /// </summary>
        private readonly List<SeqCmdLampShutter> _seqCmdLampShutterList = new List<SeqCmdLampShutter>();

        /// <summary>
        /// This is a list of all the SeqCmdSaveImage objects currently loaded.
        /// </summary>
        private readonly List<SeqCmdSaveImage> _seqCmdSaveImageList = new List<SeqCmdSaveImage>();

        /// <summary>
        /// This is a list of all the SeqCmdStartRecording objects currently loaded.
        /// </summary>
        private readonly List<SeqCmdStartRecording> _seqCmdStartRecordingList = new List<SeqCmdStartRecording>();

        /// <summary>
        /// This is a list of all the SeqCmdStopRecording objects currently loaded.
        /// </summary>
        private readonly List<SeqCmdStopRecording> _seqCmdStopRecordingList = new List<SeqCmdStopRecording>();

        /// <summary>
        /// Keeps track so we can let the user (from the Advanced window) change while a macro is running.
        /// </summary>
        private static bool _macroRunning;
        #endregion
        #region Getters
        /// <summary>
        /// These static getters give windows and sequence commands access to the shared objects.
        /// Each returns null until InstallEx or the constructor assigns it.
        /// </summary>
        public static MultiVu GetMultiVu()
        {
            return Mv;
        }
        public static int GetMvType()
        {
            return _mvType;
        }
        public static MainWindow GetMainWindow()
        {
            return MainDlg;
        }
        public static AdvancedWindow GetAdvancedWindow()
        {
            return AdvancedDlg;
        }

        public static ChangeCapsuleWindow GetChangeCapsuleWindow()
        {
            return ChangeCapsuleDlg;
        }

        public static PositionerWindow GetPositionerWindow()
        {
            return PositionerDlg;
        }

        public static BackgroundProcess GetBackgroundProcess()
        {
            return Background;
        }
        public static CameraBase GetCamera()
        {
            return Camera;
        }
        public static PositionerBase GetPositioner()
        {
            return Positioner;
        }
        public static LampShutterBase GetLampShutter()
        {
            return LampShutter;
        }
        

        public static BRTBase GetBRT()
        {
            return BRT;
        }
        public static VLBase GetVL()
        {
            return VL;
        }

        public static PpmsBase GetPpms()
        {
            return Ppms;
        }
        public static IntPtr GetMultiVuWindow()
        {
            return _mvWindowHandle;
        }

        public static int GetOptionHandle()
        {
            return _hOption;
        }

        public static bool IsMacroRunning()
        {
            return _macroRunning;
        }
        #endregion
        ///<summary>
        /// Constructor for this Option.
        /// Determines Platform type.
        /// Creates mulltivu Object.
        /// Creates Background Object.
        /// </summary>
        public InterfaceImplementation()
        {
            _mvType = 0;
            // Processes are checked in this order and the first match wins. With both PpmsMVu and
            // Dynacool running, _mvType becomes 1. With none running it stays 0 and Mv is not
            // assigned.
            if (Process.GetProcessesByName("PpmsMVu").Length > 0)
            {
                _mvType = G.PPMS;
            }
            else if (Process.GetProcessesByName("Dynacool").Length > 0)
            {
                _mvType = G.DYNACOOL;
            }
            else if (Process.GetProcessesByName("SquidVsm").Length > 0)
            {
                _mvType = G.MPMS3;
            }
            else if (Process.GetProcessesByName("VersaLab").Length > 0)
            {
                _mvType = G.VERSALAB;
            }
            if (_mvType == G.PPMS)
            {
                Mv = new PpmsMultiVu();
            }
            if (_mvType == G.DYNACOOL)
            {
                Mv = new DynacoolMultiVu();
            }
            if (_mvType == G.MPMS3)
            {
                Mv = new Mpms3MultiVu();
            }
            if (_mvType == G.VERSALAB)
            {
                Mv = new VersalabMultiVu();
            }
            if (_mvType == 0)
            {
                MessageBox.Show("MultiVu platform not supported by this option.", "Optical MFP", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // The background process is created for every platform, including when none was
            // detected.
            Background = new BackgroundProcess();
        }


        ///<summary>
        /// Called when MultiVu submits a datafile; records whether a macro is running.
        ///</summary>
        public int SubmitDatafile(string szDatafilePath, int mode)
        {
            // Only mode 2 counts as a running macro. Any other mode clears the flag, so the flag
            // always reflects the most recent submission.
            _macroRunning = (mode == 2);
            return 0;
        }

        ///<summary>
        /// Commands this module to do something.
        ///</summary>
        public bool CommandMessage(long messageId, long wparam, long lParam)
        {
            // The menu IDs are filled in by AddMenuItem during InstallEx. Until then they all hold
            // 0.
            if (messageId == _mainDialogId)
            {
                if(MainDlg != null)
                {
                    MainDlg.WindowState = WindowState.Normal;   // In case it is minimized.
                    MainDlg.Show();
                    MainDlg.Activate();
                }
                
            }

            if (messageId == _positionerDialogId)
            {
                PositionerDlg.Show();
                PositionerDlg.Activate();
            }

            if (messageId == _calculateResolutionId)
            {
                CalcResolutionDlg.Show();
            }

            if (messageId == _helpAboutId)
            {
                var dlg = new AboutWindow();
                // Setting Owner to the host main window ties the modal About box to that window.
                var helper = new WindowInteropHelper(dlg) {Owner = _mvWindowHandle};
                dlg.ShowDialog();
            }
            // Returns true whether or not messageId matched one of this option's menu items.
            return true;
        }

        /// <summary>
        /// Sets up all the things this module needs to do to be recognized by MultiVu from here on.
        /// The initial user interface has already been set up so MultiVu will know this module
        /// is available. This method will actually do all the items needed to customize the interface.
        /// </summary>
        public bool Install(int optHandle, int mainWndHandle, int bSimulating)
        {
            return InstallEx(optHandle, mainWndHandle, bSimulating, 0L);
        }

        /// <summary>
        /// Allows this Option to clean up after itself before being
        /// completely unloaded from the system.
        /// This generally undoes whatever was done in the Install() routine.
        /// </summary>
        public bool UnInstall()
        {
            // Stop runs before the temperature redirect is undone and Kill runs after it. This
            // halts the background work before the temperature setting changes.
            Background.Stop();

            if (G.GetChangeCapsuleDlg().GetRedirected())
            {
                G.RedirectTemperature("");
            }

            Background.Kill();

            // The windows close before the menu items, sequence commands and COM link are removed.
            PositionerDlg.Close();

            CalcResolutionDlg.Close();

            AdvancedDlg.Close();

            MainDlg.ReallyClose();
            
            // These menu paths must match the strings passed to AddMenuItem in InstallEx exactly.
            Mv.DeleteMenuItem(_hOption, "&Instrument,&Optical Console...", _mainDialogId);
            Mv.DeleteMenuItem(_hOption, "&Instrument,&Positioner Console...", _positionerDialogId);
            Mv.DeleteMenuItem(_hOption, "&Utilities,Calculate Image &Resolution...", _calculateResolutionId);
            Mv.DeleteMenuItem(_hOption, "&Help,About &Optical MFP...", _helpAboutId);

            // Each sequence command item is cleared before its measurement handle is unregistered.
            // Both use the handles stored during InstallEx.
            Mv.ClrSeqCmdItem(_hOption, SeqCmdMove.HMeasurement, _seqCmdMove.HSeqCmd);
            Mv.UnRegisterMeasurement(_hOption, SeqCmdMove.HMeasurement);

            Mv.ClrSeqCmdItem(_hOption, SeqCmdLampShutter.HMeasurement, _seqCmdLampShutter.HSeqCmd);
            Mv.UnRegisterMeasurement(_hOption, SeqCmdLampShutter.HMeasurement);

            Mv.ClrSeqCmdItem(_hOption, SeqCmdSaveImage.HMeasurement, _seqCmdSaveImage.HSeqCmd);
            Mv.UnRegisterMeasurement(_hOption, SeqCmdSaveImage.HMeasurement);

            Mv.ClrSeqCmdItem(_hOption, SeqCmdStartRecording.HMeasurement, _seqCmdStartRecording.HSeqCmd);
            Mv.UnRegisterMeasurement(_hOption, SeqCmdStartRecording.HMeasurement);

            Mv.ClrSeqCmdItem(_hOption, SeqCmdStopRecording.HMeasurement, _seqCmdStopRecording.HSeqCmd);
            Mv.UnRegisterMeasurement(_hOption, SeqCmdStopRecording.HMeasurement);

            Mv.ReleaseCom();
            
            LampShutter = null;
            Positioner = null;
            BRT = null;
            VL = null;
            Ppms = null;
            Can.DeInit();
            Background = null;
            PositionerDlg = null;

            ChangeCapsuleDlg = null;
            CalcResolutionDlg = null;
            AdvancedDlg = null;
            MainDlg = null;
            Mv = null;

            // Let time pass so that all the closing windows can do their
            // own neccessary termination tasks.
            Thread.CurrentThread.Join(1000);

            return true;
        }

        /// <summary>
        /// Called (indirectly) from the MultiVu Configuration Wizard.
        /// </summary>
        public bool Configure()
        {
            return true;
        }

        /// <summary>
        /// These methods are called by MultiVu for all the measurement commands that this Option supports.
        /// So, for example, MultiVu will call RunSequenceMeasurement(hMeasure, cmdStr)
        /// whenever it needs to run the Sequence Measurement commands in cmdStr. The command
        /// that was registered by this module with that measurement handle is called.
        /// </summary>
        public int RunSequenceMeasurement(int hMeasure, string cmdStr)
        {
            // Dispatch always goes to the instance created in InstallEx, not to a list entry,
            // because the parameters arrive in cmdStr. A handle that matches no command is
            // ignored, and 0 is returned either way.
            if (hMeasure == SeqCmdMove.HMeasurement)
            {
                _seqCmdMove.RunSequenceMeasurement(cmdStr);
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement)
            {
                _seqCmdLampShutter.RunSequenceMeasurement(cmdStr);
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement)
            {
                _seqCmdSaveImage.RunSequenceMeasurement(cmdStr);
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement)
            {
                _seqCmdStartRecording.RunSequenceMeasurement(cmdStr);
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement)
            {
                _seqCmdStopRecording.RunSequenceMeasurement(cmdStr);
            }
            return 0;
        }

        /// <summary>
        /// This method allows MultiVu or an Option to abort a pending Sequence/Query measurement.
        /// </summary>
        public int AbortMeasurement(int hMeasure, int bQuery)
        {
            // Only the two recording commands have an abort action, and both stop the background
            // process. Every handle gets 1 back.
            if (hMeasure == SeqCmdStartRecording.HMeasurement)
            {
                Background.Stop();
            }
            if (hMeasure == SeqCmdStopRecording.HMeasurement)
            {
                Background.Stop();
            }
            return 1;
        }

        /// <summary>
        /// This method allows MultiVu or an Option to abort a pending Sequence/Query measurement.
        /// This is a new addition for v5.0 and above. It allows a command to return whether or not its query
        /// command can be aborted.
        /// </summary>
        public int QueryAbort(int hMeasure)
        {
            return 1;
        }

        /// <summary>
        /// This routine will be called when a Sequence command is
        /// being destroyed so that all resources used by that object are released.
        /// </summary>
        public int DestroySeqCmd(int hMeasure, int hSeqCmd)
        {
            // A zero hSeqCmd or an unknown handle changes nothing. Only the first entry with a
            // matching handle is removed. The _seqCmd fields keep their instance even if it is
            // removed from its list.
            if (hMeasure == SeqCmdMove.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdMove seqToRemove = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (seqToRemove != null)
                {
                    _seqCmdMoveList.Remove(seqToRemove);
                }
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdLampShutter seqToRemove = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (seqToRemove != null)
                {
                    _seqCmdLampShutterList.Remove(seqToRemove);
                }
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdSaveImage seqToRemove = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (seqToRemove != null)
                {
                    _seqCmdSaveImageList.Remove(seqToRemove);
                }
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStartRecording seqToRemove = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (seqToRemove != null)
                {
                    _seqCmdStartRecordingList.Remove(seqToRemove);
                }
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStopRecording seqToRemove = _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (seqToRemove != null)
                {
                    _seqCmdStopRecordingList.Remove(seqToRemove);
                }
            }
            return 1;
        }


        #region Sequence Table Items
        /// <summary>
        /// MultiVu calls this when a command is on the Sequence Table and it needs to know what the internal
        /// parameters of that command are so that it can write them to a file. Later MultiVu will pass that file
        /// to ParseCommandString so that the Sequence Table in this session will be identical to the one
        /// in the previous session. So, the format of this data is between MultiVu and the Option... it is
        /// not intended for user consumption, rather it is simply an id string that is written as the command
        /// is in the Sequence Table is saved to a file. If a user saves a Datafile while this command
        /// is in the Sequence Table, the parameters passed in this string will be saved in the Datafile
        /// as well and will later be used by MultiVu to able to call this Option's ParseCommandString
        /// method to regenerate the Seqience Table in another (or the same) session.
        /// </summary>
        public int ParseCommandString(int hMeasure, int hSeqCmd, string cmdStr)
        {
            // Commands are looked up by hSeqCmd only within the list for their measurement type. A
            // zero or unknown handle leaves every command unchanged.
            if (hMeasure == SeqCmdMove.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdMove foundItem = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    foundItem.ParseCommandString(cmdStr);
                }
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdLampShutter foundItem = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    foundItem.ParseCommandString(cmdStr);
                }
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdSaveImage foundItem = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    foundItem.ParseCommandString(cmdStr);
                }
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStartRecording foundItem = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    foundItem.ParseCommandString(cmdStr);
                }
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStopRecording foundItem = _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    foundItem.ParseCommandString(cmdStr);
                }
            }
            return 0;
        }
        #endregion
        #region Editor Table Items
        /// <summary>
        /// This method allows MultiVu to get the string to show the user in the EditString window when the user
        /// highlights an instance of this command in the Eidtor Table. The contents should describe all of hte
        /// parameters that will be actually sent to the instrument when the command is executed.
        /// </summary>
        public string GetEditorString(int hMeasure, int hSeqCmd)
        {
            // Stays empty when the handle is zero or matches no loaded command.
            string resultString = "";
            if (hMeasure == SeqCmdMove.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdMove foundItem = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetEditorString();
                }
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdLampShutter foundItem = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetEditorString();
                }
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdSaveImage foundItem = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetEditorString();
                }
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStartRecording foundItem = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetEditorString();
                }
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStopRecording foundItem = _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetEditorString();
                }
            }
            return resultString;
        }
        #endregion
        #region Datafile Items
        /// <summary>
        /// This method allows MultiVu to get the string to write into the datafile when the user
        /// saves a datafile that contains an instance of this command. The string should contain
        /// all the parameters that are actually sent to the instrument when the command is executed.
        /// </summary>
        public string GetFileString(int hMeasure, int hSeqCmd)
        {
            // Stays empty when the handle is zero or matches no loaded command.
            string resultString = "";
            if (hMeasure == SeqCmdMove.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdMove foundItem = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetFileString();
                }
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdLampShutter foundItem = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetFileString();
                }
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdSaveImage foundItem = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetFileString();
                }
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStartRecording foundItem = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetFileString();
                }
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement && hSeqCmd != 0)
            {
                SeqCmdStopRecording foundItem = _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (foundItem != null)
                {
                    resultString = foundItem.GetFileString();
                }
            }
            return resultString;
        }
        #endregion
        #region Toolbar Items
        /// <summary>
        /// This method allows MultiVu to get the strings that will show up on the Ads/Cmds/Vars toolbar tooltips.
        /// This needs to be a '|' delimited string with the toolbar command first then the tooltip.
        /// For example, a string of "SeqCmdMove|Command Move;" will put the 'Command Move' tootip in
        /// the Ads/Cmds/Vars toolbar.
        /// </summary>
        public string GetToolbarString(int hMeasure, int hSeqCmd)
        {
            // hSeqCmd is not used here, because the toolbar text is static for each command type.
            string resultString = "";
            if (hMeasure == SeqCmdMove.HMeasurement)
            {
                resultString = SeqCmdMove.GetToolbarString();
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement)
            {
                resultString = SeqCmdLampShutter.GetToolbarString();
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement)
            {
                resultString = SeqCmdSaveImage.GetToolbarString();
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement)
            {
                resultString = SeqCmdStartRecording.GetToolbarString();
            }

            if (hMeasure == SeqCmdStopRecording.HMeasurement)
            {
                resultString = SeqCmdStopRecording.GetToolbarString();
            }

            return resultString;
        }
        #endregion
        #region Edit Command Items
        /// <summary>
        /// This method is called when the user highlights a command in the Sequence Table
        /// and then presses the Enter key.
        /// </summary>
        public int EditSeqCommand(int hMeasure, int hSeqCmd)
        {
            SeqCmdMove moveCmd = null;
            SeqCmdSaveImage saveImageCmd = null;
            SeqCmdLampShutter lampShutterCmd = null;
            SeqCmdStartRecording startRecordingCmd = null;
            SeqCmdStopRecording stopRecordingCmd = null;
            // Stays 0 when no command matches. Otherwise it holds that command's own
            // EditSeqCommand result.
            int val = 0;

            if (hMeasure == SeqCmdMove.HMeasurement && hSeqCmd != 0)
            {
                moveCmd = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (moveCmd != null)
                {
                    val = moveCmd.EditSeqCommand();
                }
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement && hSeqCmd != 0)
            {
                lampShutterCmd = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (lampShutterCmd != null)
                {
                    val = lampShutterCmd.EditSeqCommand();
                }
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement && hSeqCmd != 0)
            {
                saveImageCmd = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (saveImageCmd != null)
                {
                    val = saveImageCmd.EditSeqCommand();
                }
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement && hSeqCmd != 0)
            {
                startRecordingCmd = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (startRecordingCmd != null)
                {
                    val = startRecordingCmd.EditSeqCommand();
                }
            }
            if (hMeasure == SeqCmdStopRecording.HMeasurement && hSeqCmd != 0)
            {
                stopRecordingCmd = _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (stopRecordingCmd != null)
                {
                    val = stopRecordingCmd.EditSeqCommand();
                }
            }
            return val;
        }
        #endregion
        #region Cut'n'Paste
        /// <summary>
        /// This method is called when the user puts a command into the Sequence Table.
        /// It initializes the command items.
        /// </summary>
        public int GetClassItem(int hMeasure, int lMode, int hSeqCmd)
        {
            SeqCmdMove moveCmd = null;
            SeqCmdMove moveSource = null;
            SeqCmdLampShutter lampShutterCmd = null;
            SeqCmdLampShutter lampShutterSource = null;
            SeqCmdSaveImage saveImageCmd = null;
            SeqCmdSaveImage saveImageSource = null;
            SeqCmdStartRecording startRecordingCmd = null;
            SeqCmdStartRecording startRecordingSource = null;
            SeqCmdStopRecording stopRecordingCmd = null;
            // An unknown hMeasure creates nothing and returns 0.
            int val = 0;

            // Every call creates a new command with its own HSeqCmd and returns that new handle.
            // When hSeqCmd names an existing command of the same type, its parameters are copied
            // across so the pasted copy matches its source. The source stays in its list.
            if (hMeasure == SeqCmdMove.HMeasurement)
            {
                moveCmd = new SeqCmdMove();
                moveSource = _seqCmdMoveList.Find(delegate(SeqCmdMove seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (moveSource != null)
                {
                    int axis; bool forward; int speed;
                    moveSource.GetParams(out axis, out forward, out speed);
                    moveCmd.SetParams(axis, forward, speed);
                }
                _seqCmdMoveList.Add(moveCmd);
                val = moveCmd.HSeqCmd;
            }

            if (hMeasure == SeqCmdLampShutter.HMeasurement)
            {
                lampShutterCmd = new SeqCmdLampShutter();
                lampShutterSource = _seqCmdLampShutterList.Find(delegate(SeqCmdLampShutter seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (lampShutterSource != null)
                {
                    int lampBrightness;
                    bool shutterOpen;
                    lampShutterSource.GetParams(out lampBrightness, out shutterOpen);
                    lampShutterCmd.SetParams(lampBrightness,shutterOpen);
                }
                _seqCmdLampShutterList.Add(lampShutterCmd);
                val = lampShutterCmd.HSeqCmd;
            }

            if (hMeasure == SeqCmdSaveImage.HMeasurement)
            {
                saveImageCmd = new SeqCmdSaveImage();
                saveImageSource = _seqCmdSaveImageList.Find(delegate(SeqCmdSaveImage seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (saveImageSource != null)
                {                    
                    string fileName;
                    saveImageSource.GetParams(out fileName);
                    saveImageCmd.SetParams(fileName);
                }
                _seqCmdSaveImageList.Add(saveImageCmd);
                val = saveImageCmd.HSeqCmd;
            }

            if (hMeasure == SeqCmdStartRecording.HMeasurement)
            {
                startRecordingCmd = new SeqCmdStartRecording();
                startRecordingSource = _seqCmdStartRecordingList.Find(delegate(SeqCmdStartRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                if (startRecordingSource != null)
                {
                    string fileName;
                    int framesPerMin;
                    startRecordingSource.GetParams(out fileName, out framesPerMin);
                    startRecordingCmd.SetParams(fileName, framesPerMin);
                }
                _seqCmdStartRecordingList.Add(startRecordingCmd);
                val = startRecordingCmd.HSeqCmd;
            }

            // Stop recording carries no parameters, so nothing is copied into the new command.
            if (hMeasure == SeqCmdStopRecording.HMeasurement)
            {
                stopRecordingCmd = new SeqCmdStopRecording();
                _seqCmdStopRecordingList.Find(delegate(SeqCmdStopRecording seqComTofind)
                {
                    return seqComTofind.HSeqCmd == hSeqCmd;
                });
                _seqCmdStopRecordingList.Add(stopRecordingCmd);
                val = stopRecordingCmd.HSeqCmd;
            }
            
            return val;
        }

        /// <summary>
        /// This method is called when the user drops a command from
        /// another location on to the Sequence Table. It allows MultiVu
        /// to initialize the command that is coming in.
        /// </summary>
        public int InitParams(int hMeasure, int hSeqCmd)
        {
            // Accepts any dropped command without changing it.
            return 1;
        }

        /// <summary>
        /// This allows MultiVu to tell this Option: <br/>
        /// 1. Whether or not to use the simulated hardware.<br/>
        /// 2. Where to add items in the menu.<br/>
        /// 3. Which Measurement Commands this Option can execute.<br/>
        /// </summary>
        public bool InstallEx(int optHandle, int mainWndHandle, int bSimulating, long canSimFlags)
        {
            _hOption = optHandle;
            // The host passes its main window handle as an int. It is widened to IntPtr here and
            // later passed to every window constructor.
            _mvWindowHandle = (IntPtr)mainWndHandle;

            bool debugMode = G.GetDebugMode();
            // In debugMode, we ask if they want to use real or simulated hardware...
            // Overriding what MultiVu tells us.
            MessageBoxResult debugResult = MessageBoxResult.No;
            int camType = G.GetCameraType();

            // The debug prompt appears only when the host asks for simulation. When the host asks
            // for real hardware, it is never replaced by simulation.
            if (bSimulating != 0)
            {
                if (debugMode)
                {
                    debugResult  = MessageBox.Show("Use REAL option Hardware instead of simulated?", "Optical MFP DEBUG",
                        MessageBoxButton.YesNo);
                }
            }
            if (bSimulating == 0)
            {
                Can.Init();
                // A camera type of 2 selects CameraECam. Any other value selects the IDS uEye
                // camera.
                if (camType == G.ECAM)
                {
                    Camera = new CameraECam();
                }
                else
                {
                    Camera = new CameraIDSuEye();
                }               
                Positioner = new PositionerReal();
                LampShutter = new LampShutterReal();
                // BRT exists only on platforms 2 and 4, VL only on 4, and Ppms only on 1. On
                // platform 3 all three stay null, and their getters return null.
                if (_mvType == G.DYNACOOL || _mvType == G.VERSALAB)
                {
                    BRT = new BRTReal();
                }
                if (_mvType == G.VERSALAB)
                {
                    VL = new VLReal();
                }
                if (_mvType == G.PPMS)
                {
                    Ppms = new PpmsReal();
                }
            }
            else
            {
                // Answering Yes switches only the camera, positioner and lamp/shutter to real
                // hardware. The platform-specific objects created below stay simulated.
                if (debugResult == MessageBoxResult.Yes)
                {
                    if (camType == G.ECAM)
                    {
                        Camera = new CameraECam();
                    }
                    else
                    {
                        Camera = new CameraIDSuEye();
                    }                    
                    Positioner = new PositionerReal();
                    LampShutter = new LampShutterReal();
                }
                else
                {
                    Camera = new CameraSim();
                    Positioner = new PositionerSim();
                    LampShutter = new LampShutterSim();
                }
                if (_mvType == G.DYNACOOL || _mvType == G.VERSALAB)
                {
                    BRT = new BRTSim();
                }
                if (_mvType == G.VERSALAB)
                {
                    VL = new VLSim();
                }
                if (_mvType == G.PPMS)
                {
                    Ppms = new PpmsSim();
                }
            }
            Mv.AddMenuItem(_hOption, "&Instrument,&Optical Console...", ref _mainDialogId);
            Mv.AddMenuItem(_hOption, "&Instrument,&Positioner Console...", ref _positionerDialogId);
            Mv.AddMenuItem(_hOption, "&Utilities,Calculate Image &Resolution...", ref _calculateResolutionId);
            Mv.AddMenuItem(_hOption, "&Help,About &Optical MFP...", ref _helpAboutId);
            _seqCmdMove = new SeqCmdMove();
            _seqCmdLampShutter = new SeqCmdLampShutter();
            _seqCmdSaveImage = new SeqCmdSaveImage();
            _seqCmdStartRecording = new SeqCmdStartRecording();
            _seqCmdStopRecording = new SeqCmdStopRecording();
            // The first instance of each type also goes into its list, so lookups by HSeqCmd find
            // it like any pasted command.
            _seqCmdMoveList.Add(_seqCmdMove);
            _seqCmdLampShutterList.Add(_seqCmdLampShutter);
            _seqCmdSaveImageList.Add(_seqCmdSaveImage);
            _seqCmdStartRecordingList.Add(_seqCmdStartRecording);
            _seqCmdStopRecordingList.Add(_seqCmdStopRecording);
            // Each HMeasurement is assigned from RegisterMeasurement before SetSeqCmdItem uses it.
            // Every later dispatch compares against these static handles.
            SeqCmdMove.HMeasurement = Mv.RegisterMeasurement(_hOption, SeqCmdMove.GetMnemonicString(), "/Positioner", 1);
            Mv.SetSeqCmdItem(_hOption, SeqCmdMove.HMeasurement, _seqCmdMove.HSeqCmd);
            SeqCmdLampShutter.HMeasurement = Mv.RegisterMeasurement(_hOption, SeqCmdLampShutter.GetMnemonicString(), "/Camera", 1);
            Mv.SetSeqCmdItem(_hOption, SeqCmdLampShutter.HMeasurement, _seqCmdLampShutter.HSeqCmd);
            SeqCmdSaveImage.HMeasurement = Mv.RegisterMeasurement(_hOption, SeqCmdSaveImage.GetMnemonicString(), "/Camera", 2);
            Mv.SetSeqCmdItem(_hOption, SeqCmdSaveImage.HMeasurement, _seqCmdSaveImage.HSeqCmd);
            SeqCmdStartRecording.HMeasurement = Mv.RegisterMeasurement(_hOption, SeqCmdStartRecording.GetMnemonicString(), "/Camera", 3);
            Mv.SetSeqCmdItem(_hOption, SeqCmdStartRecording.HMeasurement, _seqCmdStartRecording.HSeqCmd);
            SeqCmdStopRecording.HMeasurement = Mv.RegisterMeasurement(_hOption, SeqCmdStopRecording.GetMnemonicString(), "/Camera", 4);
            Mv.SetSeqCmdItem(_hOption, SeqCmdStopRecording.HMeasurement, _seqCmdStopRecording.HSeqCmd);


            // Windows are built only after the hardware objects and sequence commands exist. The
            // main window opens immediately on every platform except 3.
            MainDlg = new MainWindow(_mvWindowHandle);
            AdvancedDlg = new AdvancedWindow(_mvWindowHandle);
            CalcResolutionDlg = new CalcResolutionWindow(_mvWindowHandle);
            ChangeCapsuleDlg = new ChangeCapsuleWindow(_mvWindowHandle);
            PositionerDlg = new PositionerWindow(_mvWindowHandle);

            // Except for MPMS3
            if(_mvType != G.MPMS3)
                MainDlg.Show();

            // Initialization starts last, once all hardware objects and windows are assigned.
            G.GetProcess().StartInitialization();
            
            return _mvType != 0;
        }

        // This method is not an interface implementation.
        public bool SetTemperture(double temp, double rate, int approach)
        {
            return _mvType == 0;
            
        }
        #endregion
    }
}
