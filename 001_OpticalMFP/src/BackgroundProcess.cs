/*
 * Runs the optical hardware on one background thread, driven by a small command state machine.
 * Caller threads write a command code into _command. For blocking calls, they then poll _state
 * with 100 ms joins until the thread reports the state they want. The thread reads the command and
 * runs DoInitialization or DoCamera, then clears the command and reports STOPPED. DoCamera loops
 * on frames: it sends changed camera settings, updates the display and, while recording, appends
 * frames to an AVI file. Most waits on the thread go through Sleeper, which also applies shutter
 * requests and polls temperature, so those take effect between steps.
 */
namespace OpticalMFP
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using OpticalMFP.Hardware;

    public class BackgroundProcess
    {
        #region Fields

        // Execution States

        private const int NONE = 0;
        /// <summary>
        /// Private codes are commands written to _command, and public codes are values of _state
        /// passed to the dialogs. NONE means no command is pending, and any other value cuts a
        /// Sleeper wait short.
        /// </summary>
        private const int INITIALIZE = 1;
        private const int START_CAMERA = 2;
        private const int STOP_CAMERA = 3;
        private const int START_RECORDING = 4;
        private const int STOP_RECORDING = 5;
        private const int STOP_DOWNLOADING = 6;
        private const int KILL = -1;
        public const int STOPPED = 0;
        public const int INITIALIZING = 1;
        public const int CAMERA_ACTIVE = 2;
        public const int KILLED = -1;
        /// <summary>
        /// Static, so one slot is shared by every instance, and each constructor replaces it with a
        /// new thread. Join with a timeout is used throughout as a bounded wait.
        /// </summary>
        protected static Thread BackgroundThread;
        /// <summary>
        /// Written by caller threads and by the background thread, and set back to NONE once acted
        /// on. Only one command is held at a time, so a new write replaces one not yet read.
        /// </summary>
        private int _command;
        /// <summary>
        /// Written only by the background thread; callers poll it to learn when a command has
        /// finished.
        /// </summary>
        private int _state;
        private int _videoIntervalMsecs;
        private string _errorString;
        private string _videoFileName;
        /// <summary>
        /// Capsule names, either from the SROM download or from OPC*.cfg file names. It starts
        /// empty, so it is not null before initialization runs.
        /// </summary>
        private string[] _capsule = new string[0];
        private bool _cameraOk;
        private bool _positionerOk;
        private bool _lampShutterOk;
        private bool _recording;
        private bool _paramsChanged;
        private bool _recordingFromSequence;
        private bool _downloadingSrom;
        /// <summary>
        /// _shutterOpen and _shutterChanged hand a shutter request to the background thread, which
        /// applies it inside Sleeper.
        /// </summary>
        private bool _shutterOpen;
        private bool _shutterChanged;
        private CameraParameters _camParam;
        /// <summary>
        /// Time of the last temperature poll; setting it here makes the first poll come about 2 s
        /// after construction.
        /// </summary>
        private DateTime _tempDateTime;

        #endregion Fields

        #region Constructors (1)

        public BackgroundProcess()
        {
            _tempDateTime = DateTime.Now;
            BackgroundThread = new Thread(Execute);
            // The thread starts at once, before any dialog may exist; Execute waits for the
            // dialogs itself.
            BackgroundThread.Start();
        }

        #endregion Constructors

        #region Methods

        //
        // Externally called functions which Signal the Command State Machine.
        // Use while loops to wait for the desired state to be acheived.
        //
        public void StartInitialization()
        {
            // Ignored unless the thread is idle. The command is only queued, and INITIALIZING
            // appears once the background thread picks it up.
            if (_state != STOPPED)
            {
                return;
            }
            _command = INITIALIZE;
            //
            // do not wait until the state is INITIALIZING to return !
            //
        }

        /// <summary>
        /// Copies each setting into the shared _camParam and flags it. DoCamera sends it to the
        /// camera at its start or on its next frame, through SendParamsToCamera.
        /// </summary>
        public void SetCameraParams(CameraParameters camParam)
        {
            _camParam.Exposure = camParam.Exposure;
            _camParam.Brightness = camParam.Brightness;
            _camParam.Contrast = camParam.Contrast;
            _camParam.Gain = camParam.Gain;
            _camParam.Gamma = camParam.Gamma;
            _camParam.Red = camParam.Red;
            _camParam.Green = camParam.Green;
            _camParam.Blue = camParam.Blue;
            _paramsChanged = true;
        }


        /// <summary>
        /// Reads back the shared settings, which after initialization are either the saved ones or
        /// the camera defaults.
        /// </summary>
        public void GetCameraParams(ref CameraParameters camParam)
        {
            camParam.Exposure = _camParam.Exposure;
            camParam.Brightness = _camParam.Brightness;
            camParam.Contrast = _camParam.Contrast;
            camParam.Gain = _camParam.Gain;
            camParam.Gamma = _camParam.Gamma;
            camParam.Red = _camParam.Red;
            camParam.Green = _camParam.Green;
            camParam.Blue = _camParam.Blue;
        }


        /// <summary>
        /// Acts only when the thread is idle, then blocks until DoCamera reports CAMERA_ACTIVE. In
        /// any other state, including INITIALIZING, it returns at once without starting anything.
        /// </summary>
        public void StartCamera()
        {
            if (_state == STOPPED)
            {
                _command = START_CAMERA;
                do
                {
                    BackgroundThread.Join(100);
                } while (_state != CAMERA_ACTIVE);
            }
        }


        /// <summary>
        /// Recording is stopped first so the AVI file is closed before capture ends. The loop exits
        /// once Execute resets _state to STOPPED after DoCamera returns; if the state was already
        /// STOPPED, it exits after the first wait.
        /// </summary>
        public void Stop()
        {
            StopRecording();
            _command = STOP_CAMERA;
            do
            {
                BackgroundThread.Join(100);
            } while (_state != STOPPED);
        }



        #region Video Recording With *.AVI Files
        //
        // Video Recording is a separate thread started when the back thread is up and active.
        // The thread will request that the camera be started if it is not active.
        // 
        public void StartRecording(string fileName, int framesPerMin, bool calledFromSequence)
        {
            // When the camera was stopped, this blocks until it is active, so the START_RECORDING
            // command below is read by DoCamera's loop.
            StartCamera();

            _videoFileName = fileName;
            // Integer milliseconds between recorded frames: 4 frames per minute gives 60000 / 4 =
            // 15000 ms, and 7 gives 8571. A count of zero or less keeps the previous interval.
            if (framesPerMin > 0)
            {
                _videoIntervalMsecs = (60000 / framesPerMin);
            }
            _command = START_RECORDING;
            _recordingFromSequence = calledFromSequence;
        }



        /// <summary>
        /// Does nothing when not recording; otherwise waits until DoCamera has closed the AVI file
        /// and cleared _recording.
        /// </summary>
        public void StopRecording()
        {
            if (!_recording)
            {
                return;
            }
            _command = STOP_RECORDING;
            do
            {
                BackgroundThread.Join(100);
            } while (_recording);
            _recordingFromSequence = false;
        }


        /// <summary>
        /// Only honored if set during the 3 s pause in DoInitialization before the download begins,
        /// and it also ends that pause early.
        /// </summary>
        public void StopDownloadingSrom()
        {
            _command = STOP_DOWNLOADING;
        }


        #endregion Video Recording With *.AVI Files


        /// <summary>
        /// Stops the camera and recording, then asks Execute to leave its loop. It returns once the
        /// hardware has been de-initialized and the state is KILLED.
        /// </summary>
        public void Kill()
        {
            Stop();
            _command = KILL;
            do
            {
                BackgroundThread.Join(100);
            } while (_state != KILLED);
        }


        public void GetErrorString(out string errorString)
        {
            errorString = _errorString;
        }


        public bool IsRecording()
        {
            return _recording;
        }


        public bool IsDownloadingSrom()
        {
            return _downloadingSrom;
        }


        public string[] GetCapsuleArray()
        {
            return _capsule;
        }


        /// <summary>
        /// Only records the request; the background thread applies it in its next 10 ms Sleeper
        /// slice.
        /// </summary>
        public void OpenShutter(bool open)
        {
            _shutterOpen = open;
            _shutterChanged = true;
        }


        #region Background Command Thread
        //
        //	_command State Machine - Primary Command Thread
        //
        //	INITIALIZE			System is first powered up, brought on line
        //
        //	START_CAMERA		User starts image capture, display
        //	STOP_CAMERA			User Stops Image capture, display
        //
        protected void Execute()
        {
            _state = STOPPED;
            _command = STOP_CAMERA;
            while (true)
            {
                // Does nothing until all three dialogs exist, since the steps below report to
                // them.
                if (G.GetMainDlg() == null)
                {
                    continue;
                }
                if (G.GetAdvancedDlg() == null)
                {
                    continue;
                }
                if (G.GetChangeCapsuleDlg() == null)
                {
                    continue;
                }
                // Each command runs to completion inside its handler; DoCamera returns only on
                // STOP_CAMERA or when the camera stops acquiring.
                if (_command == INITIALIZE)
                {
                    DoInitialization();
                }
                if (_command == START_CAMERA)
                {
                    DoCamera();
                }
                // KILL leaves the loop and skips the reset below, so _state becomes KILLED only
                // after the hardware de-init calls.
                if (_command == KILL)
                {
                    break;
                }
                // Any command still held, handled or not, is dropped here, and the state returns
                // to STOPPED.
                _command = NONE;
                _state = STOPPED;
                UpdateExecutionState();
                // Returns early when a new command arrives, so commands are picked up without
                // waiting the full 500 ms.
                Sleeper(500);
            }
            G.GetCamera().DeInit();
            G.GetPositioner().DeInit();
            G.GetLampShutter().DeInit();
            _state = KILLED;
        }


        protected void DoInitialization()
        {
            // Cleared first so that a STOP_DOWNLOADING arriving during the pause below can be seen
            // by the check after it.
            _command = NONE;
            _state = INITIALIZING;
            UpdateExecutionState();
            //
            // On new instruments, download the SROM contents.
            //
            if ((G.GetMvType() == G.DYNACOOL) || (G.GetMvType() == G.VERSALAB))
            {
                G.GetBRT().Init();
                if (G.GetMvType() == G.VERSALAB)
                {
                    G.GetVL().Init();
                }
                G.GetChangeCapsuleDlg().SafeShowDialog(true);
                // The 3 s wait ends early on any new command. Only STOP_DOWNLOADING skips the SROM
                // download, and the command is cleared either way.
                Sleeper(3000);
                if (_command != STOP_DOWNLOADING)
                {
                    DownloadSrom();
                }
                _command = NONE;
            }
            else
            {
                // Other instrument types take capsule names from config files in the option folder
                // instead.
                GetOpcNames();
                G.GetChangeCapsuleDlg().SafeShowDialog(false);
            }
            do // Wait for the Dialog to self close
            {
                Sleeper(1000);
            } while (G.GetChangeCapsuleDlg().IsVisible);
            UpdateStatusArea("Initializing Camera...");
            _cameraOk = G.GetCamera().Init();
            //
            // Load the last used camera settings from registry.
            // Set the values if they are available
            //
            G.LoadCameraSettings(ref _camParam);
            // A saved exposure above zero is taken as a saved set and sent to the camera;
            // otherwise the camera defaults are read into _camParam.
            if (_camParam.Exposure > 0) G.GetCamera().SetParams(_camParam);
            else G.GetCamera().GetDefaultParams(ref _camParam);

            string statusString;
            G.GetCamera().GetStatusString(out statusString);
            UpdateStatusArea(statusString);
            if (!_cameraOk)
            {
                G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", statusString, 0);
            }
            // Each device's status stays on the status line for about 2 s before the next message.
            BackgroundThread.Join(2000);
            UpdateStatusArea("Initializing Positioner...");

            // Up to three attempts, with a 1 s settle after each and a 2 s pause before the second
            // and third. The status string from the last attempt is the one logged on failure.
            for (int i = 0; i < 3; i++)
            {
                _positionerOk = G.GetPositioner().Init();
                BackgroundThread.Join(1000);
                G.GetPositioner().GetStatusString(out statusString);
                UpdateStatusArea(statusString);
                if (_positionerOk)
                {
                    break;
                }
                if (i < 2)
                {
                    BackgroundThread.Join(2000);
                    UpdateStatusArea("Retrying Positioner...");
                }
            }
            if (!_positionerOk)
            {
                G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", statusString, 0);
            }
            BackgroundThread.Join(2000);
            UpdateStatusArea("Initializing Lamp/Shutter...");
            _lampShutterOk = G.GetLampShutter().Init();
            G.GetLampShutter().GetStatusString(out statusString);
            UpdateStatusArea(statusString);
            if (!_lampShutterOk)
            {
                G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", statusString, 0);
            }

            BackgroundThread.Join(2000);
            // The dialogs receive each device's result separately; the success message below needs
            // all three.
            G.GetMainDlg().Initialize(_cameraOk, _positionerOk, _lampShutterOk);
            G.GetAdvancedDlg().Initialize();
            if (_cameraOk && _positionerOk && _lampShutterOk)
            {
                UpdateStatusArea("SYSTEM INITIALIZED");
            }
        }


        /// <summary>
        /// _downloadingSrom is true only for the duration of the download call, so
        /// IsDownloadingSrom can be polled from another thread. It always returns true, and the
        /// call's error text goes into _errorString.
        /// </summary>
        protected bool DownloadSrom()
        {
            _command = NONE;
            //
            // Reads the capsule strings from SROM into array
            _downloadingSrom = true;
            G.GetBRT().DownloadCapsuleStrings(out _capsule, out _errorString);
            _downloadingSrom = false;
            return true;
        }


        /// <summary>
        /// Removes the last four characters, so "OPC12.cfg" gives "OPC12". Names of three
        /// characters or fewer are skipped. The names replace whatever _capsule held.
        /// </summary>
        protected bool GetOpcNames()
        {
            // Starts from an empty list on each call, then grows by one entry per accepted name,
            // in the order Directory.GetFiles returns.
            _capsule = new string[0];
            // Search for files named "OPC*.cfg". Use filenames as names for capsules.
            string tmpname = "";
            string[] files;
            // Searches only the top level of the option folder.
            files = Directory.GetFiles(G.GetOptionFolder() + "\\", "OPC*.cfg");
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] != null)
                {
                    tmpname = Path.GetFileName(files[i]);
                }
                string name;
                name = tmpname.Substring(0, tmpname.Length - 4);
                if (name.Length > 3)
                {
                    Array.Resize(ref _capsule, _capsule.Length + 1);
                    _capsule[_capsule.Length - 1] = name;
                }
            }
            // _errorString is set only when no names were found; otherwise it keeps its earlier
            // value.
            if (_capsule.Length == 0)
            {
                _errorString = "No Capsule config files (OPC*.cfg) found !";
            }
            _downloadingSrom = false;
            return true;
        }


        /// <summary>
        /// Each pass waits about 10 ms. When a frame is ready, it takes the frame, sends any
        /// changed settings, triggers the next capture and shows the frame. It then handles
        /// STOP_RECORDING and START_RECORDING. Recording is started, fed and stopped only in this
        /// loop and at its end.
        /// </summary>
        protected void DoCamera()
        {
            int status;
            string statusString;
            // Indexed by animate, which cycles 0, 1, 2, 3 with each displayed frame, so the status
            // text gains zero to three dots in turn.
            string[] animateString = new string[] { "", ".", "..", "..." };
            int width = 0;
            int height = 0;
            byte[] imgBytes = null;
            int animate = 0;
            _command = NONE;
            _state = CAMERA_ACTIVE;
            UpdateExecutionState();
            //
            // Send the exposure, brightness, etc to the Camera.
            //
            _paramsChanged = true;
            SendParamsToCamera();
            G.GetCamera().StartCapture();

            UpdateStatusArea("DISPLAYING...");
            Sleeper(500);

            DateTime tempDate = DateTime.Now;

            DateTime recTime = DateTime.Now;
            // nowTime is set once here and never updated, so the sequence check below measures
            // from the start of this method.
            DateTime nowTime = DateTime.Now;

            while (true)
            {
                if (Sleeper(10))
                {
                    break;
                }
                G.GetCamera().GetStatus(out status);
                if (status != CameraBase.ACQUIRING)
                {
                    // Something went wrong
                    break;
                }
                if (G.GetCamera().IsNextImageReady())
                {
                    G.GetCamera().GetImage(out width, out height, out imgBytes);

                    SendParamsToCamera();						// see if any parameters have changed
                    // The next capture is triggered before the display update, so the camera works
                    // on the next frame while this one is shown.
                    G.GetCamera().Capture();					// trigger next image, takes some time

                    G.GetMainDlg().UpdateImage(width, height, imgBytes);
                    animate = (animate + 1) % 4;

                    if (_recording)
                    {
                        string timeStr;

                        UpdateStatusArea("RECORDING" + animateString[animate]);

                        tempDate = DateTime.Now;			// see if time to add to recording

                        // Ticks are 100 ns, so milliseconds times 10000 gives ticks. With 15000
                        // ms, a frame is added once 150,000,000 ticks (15 s) have passed since the
                        // last one. recTime advances even when the write fails, so a failed frame
                        // is not retried.
                        if (tempDate.Ticks >= recTime.Ticks + _videoIntervalMsecs * 10000)
                        {
                            // The recorded frame is the dialog's processed image, which replaces
                            // the raw bytes just shown.
                            G.GetMainDlg().GetProcessedImage(out imgBytes);
                            if (!AviFile.AddToRecording(imgBytes))
                            {
                                // write failed
                                timeStr = "Error adding image to .AVI video file.";
                                UpdateStatusArea(timeStr);
                                G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", timeStr, 0);
                                Sleeper(2000);
                            }
                            recTime = tempDate;
                        }
                        // A sequence recording is stopped once 1 s has passed since this method
                        // started and GetMacroState() returns 0. The stop is handled by the check
                        // below in the same pass.
                        if (_recordingFromSequence)
                        {									// terminate after 1 sec in SEQ
                            if (tempDate.Ticks >= nowTime.Ticks + TimeSpan.TicksPerSecond)
                            {
                                if (G.GetMv().GetMacroState() == 0)
                                {
                                    _command = STOP_RECORDING;
                                }
                            }
                        }
                    }
                    else
                    {
                        UpdateStatusArea("DISPLAYING" + animateString[animate]);
                    }
                }
                // StopRecording on the caller side waits for _recording to turn false here.
                if (_command == STOP_RECORDING)
                {
                    AviFile.StopRecording();
                    _recording = false;
                    _recordingFromSequence = false;
                    _command = NONE;
                }
                if (_command == START_RECORDING)
                {
                    if (_recording)
                    {
                        AviFile.StopRecording();
                    }
                    // Width and height come from the last frame taken and are still 0 if none has
                    // arrived. Any open recording is closed first, so a new START_RECORDING
                    // replaces it.
                    _recording = AviFile.StartRecording(_videoFileName, height, width, _videoIntervalMsecs);
                    if (!_recording)
                    {
                        G.GetCamera().GetStatusString(out statusString);
                        UpdateStatusArea(statusString);
                        Sleeper(100);
                    }
                    // The first frame is added one full interval after this time.
                    recTime = DateTime.Now;		// time of initial image
                    _command = NONE;
                }
            }
            // The AVI file is closed and _recording cleared whatever ended the loop.
            AviFile.StopRecording();
            _recording = false;
            G.GetCamera().StopCapture();
            G.GetCamera().GetStatus(out status);
            // A camera left in any state other than IDLE is reported and logged.
            if (status == CameraBase.IDLE)
            {
                UpdateStatusArea("READY");
            }
            else
            {
                G.GetCamera().GetStatusString(out statusString);
                UpdateStatusArea(statusString);
                G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", statusString, 0);
            }
        }



        /// <summary>
        /// Called only from the background thread; both dialogs get the same state.
        /// </summary>
        private void UpdateExecutionState()
        {
            G.GetMainDlg().UpdateExecutionState(_state);
            G.GetAdvancedDlg().UpdateExecutionState(_state);
        }


        private void UpdateStatusArea(string statusString)
        {
            G.GetMainDlg().UpdateStatusArea(statusString);
        }


        /// <summary>
        /// Called at start and once per frame in DoCamera, so settings from SetCameraParams reach
        /// the camera before the next capture trigger.
        /// </summary>
        private void SendParamsToCamera()
        {
            if (_paramsChanged)
            {
                // Cleared first, so a change made while this one is sent is sent next time.
                _paramsChanged = false;
                G.GetCamera().SetParams(_camParam);
            }
        }


        /// <summary>
        /// Waits in 10 ms slices, at least one: 500 gives 50 slices and 15 gives 1. Each slice
        /// applies a pending shutter change and stops on any pending command, and temperature is
        /// polled after the wait. It returns true only when the command is STOP_CAMERA, which
        /// DoCamera uses to end its loop; other commands only shorten the wait.
        /// </summary>
        private bool Sleeper(int mSecs)
        {
            if (mSecs < 10)
            {
                mSecs = 10;
            }
            for (int i = 1; i <= (mSecs / 10); i++)
            {
                BackgroundThread.Join(10);
                if (_shutterChanged)
                {
                    // The flag is cleared before the shutter call, so a request made during that
                    // call is applied in the next slice.
                    _shutterChanged = false;
                    G.GetLampShutter().OpenShutter(_shutterOpen);
                }
                if (_command != NONE)
                {
                    break;
                }
            }
            UpdateTemperature();
            if (_command == STOP_CAMERA)
            {
                return true;
            }
            // Stop state found
            return false;
        }
        #endregion Background Command Thread

        /// <summary>
        /// Temperature is 0 unless the capsule dialog reports redirection; then it is the
        /// redirected reading, or -1 if that read fails. The value goes to the main dialog, and on
        /// VERSALAB with redirection also to UpdateVersalabPID. The timer restarts from a fresh
        /// clock reading after this work.
        /// </summary>
        private void UpdateTemperature() // Poll once / 2 secs. for temperature
        {
            DateTime dtNow = DateTime.Now;
            double temperature = 0;

            if (dtNow.Ticks >= _tempDateTime.Ticks + 20000000) // 2 secs later
            {
                if (G.GetChangeCapsuleDlg().GetRedirected()) // Redirected ?
                {
                    if (!G.ReadRedirectedTemperature(out temperature))
                    {
                        temperature = -1;
                    }
                }
                G.GetMainDlg().UpdateTemperature(temperature);
                if (G.GetMvType() == G.VERSALAB)
                {
                    if (G.GetChangeCapsuleDlg().GetRedirected()) // Redirected ?
                    {
                        if (!G.UpdateVersalabPID(temperature, false))
                        {
                            G.GetMv().LogError(G.GetOptionHandle(), 2, "Optical MFP", "GetVL().SetRedirectPID() failed when changing PID parameters.", 0);
                        }
                    }
                }
                _tempDateTime = DateTime.Now;
            }
        }
        #endregion Methods
    }
}
