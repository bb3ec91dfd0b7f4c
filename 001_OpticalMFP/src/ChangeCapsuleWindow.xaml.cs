/*
 * Shows a capsule picker that first waits for the Srom download to start and finish, then lists
 * the capsules the process reports. A background thread runs Execute, polling every 500 ms and
 * moving _state from IDLE or WAITING through DOWNLOADING_STARTED to DOWNLOADING_DONE, asking the
 * UI thread to redraw each time. OnRender updates the controls; on DOWNLOADING_DONE it fills the
 * list and sets DIALOG_UPDATED, which ends the thread. SafeShowDialog starts the wait, and the
 * caller reads the choice afterwards through GetCapsule and GetRedirected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;

namespace OpticalMFP
{
    /// <summary>
    /// Interaction logic for ChangeCapsuleWindow.xaml
    /// </summary>
    public partial class ChangeCapsuleWindow : System.Windows.Window
    {
        private const int IDLE = 0;
        private const int WAITING = 1;
        private const int DOWNLOADING_STARTED = 2;
        private const int DOWNLOADING_DONE = 3;
        private const int DIALOG_UPDATED = 4;

        /// <summary>
        /// Written by the polling thread and by OnRender on the UI thread. Each step moves forward
        /// only, and nothing leaves DIALOG_UPDATED.
        /// </summary>
        private int _state = IDLE;

        protected static Thread ProgressThread;

        private string _capsule;

        private bool _waitForSromDownload;
        private bool _tempRedirected;

        private double _progress = 0.0;

        public ChangeCapsuleWindow(IntPtr mvWindowHandle)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = mvWindowHandle;

            InitializeComponent();

            ComboboxCapsule.IsEnabled = false;
            CheckboxEnableUserTemp.IsEnabled = false;
            ButtonOk.IsEnabled = false;
            ButtonCancel.IsEnabled = true;

            _waitForSromDownload = true;

            // The polling thread starts here but does nothing until SafeShowDialog sets WAITING or
            // clears the wait flag. It runs until DIALOG_UPDATED and is a background thread, so it
            // does not keep the process alive when the dialog is never shown.
            ProgressThread = new Thread(this.Execute);
            ProgressThread.IsBackground = true;
            ProgressThread.Start();
        }

        /// <summary>
        /// ShowDialog is queued on the dispatcher and this method returns at once, so the dialog
        /// result is not available here. With waitForSromDownload false, the next poll jumps
        /// straight to DOWNLOADING_DONE and skips the progress phase.
        /// </summary>
        public void SafeShowDialog(bool waitForSromDownload)
        {
            _waitForSromDownload = waitForSromDownload;
            if (_waitForSromDownload)
            {
                _state = WAITING;
            }

            DelegateTypeShowDialog dg = new DelegateTypeShowDialog(this.ShowDialog);
            this.Dispatcher.BeginInvoke(dg);
        }

        public delegate bool? DelegateTypeShowDialog();

        public void GetCapsule(out string capsule)
        {
            capsule = _capsule;
        }

        public bool GetRedirected()
        {
            return _tempRedirected;
        }

        /// <summary>
        /// Runs on the UI thread after each InvalidateVisual. The DOWNLOADING_DONE branch runs
        /// once, since it ends by setting DIALOG_UPDATED. An empty capsule list leaves the controls
        /// disabled and shows the process error text instead.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_state == WAITING)
            {
                ProgressbarDownloading.Value = _progress;
            }

            if (_state == DOWNLOADING_STARTED)
            {
                ProgressbarDownloading.Value = _progress;

                // disable user cancel and enable only after downloading done 
                ButtonCancel.IsEnabled = false;
            }

            if (_state == DOWNLOADING_DONE)
            {
                String[] capsuleArray = G.GetProcess().GetCapsuleArray();
                for (int i = 0; i < capsuleArray.Length; i++)
                {
                    ComboboxCapsule.Items.Add(capsuleArray[i]);
                }

                if (capsuleArray.Length != 0)
                {
                    ComboboxCapsule.IsEnabled = true;
                    ComboboxCapsule.SelectedIndex = 0;
                    CheckboxEnableUserTemp.IsEnabled = true;
                    CheckboxEnableUserTemp.IsChecked = true;
                    LabelDownloading.Visibility = Visibility.Hidden;
                    ButtonOk.IsEnabled = true;
                }
                else
                {
                    String errorString;

                    G.GetProcess().GetErrorString(out errorString);
                    LabelDownloading.Content = errorString;
                }

                ProgressbarDownloading.Visibility = Visibility.Hidden;
                ButtonCancel.IsEnabled = true;

                _state = DIALOG_UPDATED;
            }
        }

        protected void Execute()
        {
            while (true)
            {
                Boolean isSromDownloading = G.GetProcess().IsDownloadingSrom();

                if (_state == IDLE || _state == WAITING)
                {
                    if (!_waitForSromDownload)
                    {
                        _state = DOWNLOADING_DONE;
                    }
                }
                if (_state == WAITING)
                {
                    if (isSromDownloading)
                    {
                        _state = DOWNLOADING_STARTED;
                    }
                }
                if (_state == DOWNLOADING_STARTED)
                {
                    if (!isSromDownloading)
                    {
                        _state = DOWNLOADING_DONE;
                    }
                }

                if (_state == DOWNLOADING_STARTED)
                {
                    // The bar moves a fiftieth of the remaining distance per poll, so it
                    // approaches 100 without reaching it: 0, then 2, then 3.96.
                    _progress += ((100.0 - _progress) / 50.0);
                }

                if (_state == WAITING || _state == DOWNLOADING_STARTED || _state == DOWNLOADING_DONE)
                {
                    // Controls belong to the UI thread, so the redraw is posted there rather than
                    // done on this thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.InvalidateVisual));
                }

                if (_state == DIALOG_UPDATED)
                {
                    break;
                }
                // Joining the current thread with a timeout waits the full 500 ms, acting as a
                // sleep.
                Thread.CurrentThread.Join(500);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // When the box is checked, temperature is redirected to the chosen capsule; otherwise
            // it is reset with an empty name. The caller reads both choices after the dialog
            // hides.
            _capsule = ComboboxCapsule.Text;
            if (CheckboxEnableUserTemp.IsChecked == true)
            {
                G.RedirectTemperature(_capsule);
                _tempRedirected = true;
            }
            else
            {
                _tempRedirected = false;
                G.RedirectTemperature("");
            }

            this.DialogResult = true;
            this.Hide();
        }

        private void ChangeCapsuleWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled so the window can be reused. Before the download starts,
            // the download is stopped and the wait flag cleared; once the list is shown, the
            // window just hides. During the download, or before the list is filled, closing does
            // nothing.
            e.Cancel = true;
            if (_state == IDLE || _state == WAITING)
            {
                G.GetProcess().StopDownloadingSrom();
                _waitForSromDownload = false;

                this.DialogResult = false;
                this.Hide();
            }
            else if (_state == DIALOG_UPDATED)
            {
                this.DialogResult = false;
                this.Hide();
            }
        }
    }
}
