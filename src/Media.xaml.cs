/*
 * Shows a window that tells the user how to put in, remove or turn over a tag, with separate steps
 * for Kiosk and Lite behaviors. The constructor picks the instruction text and layout from the
 * requested Behavior and the video setting. On load, the window either starts a background worker
 * that watches the drawer door or shows the continue button at once, and it starts the instruction
 * video when video is enabled. The worker and the UI thread share _run: the worker shows or hides
 * the continue button as the door opens and closes, and Continue or the timeout clear _run to end
 * its loop before closing. Closing stops and releases the video player.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelbeTra.VendingMachines.Tagging.Core;
using System.Threading;
using BelbeTra.VendingMachines.Tagging.UI.Properties;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    public partial class Media : Controls.TimedWindow
    {
        #region Members

        /// <summary>
        /// The explicit values 1 to 5 give each behavior a fixed number; AjustText and GetVideo
        /// each switch on every one of them.
        /// </summary>
        public enum Behavior
        {
            Kiosk_PutTag = 1,
            Kiosk_RemoveTag = 2,
            Lite_PutTag = 3,
            Lite_RemoveTag = 4,
            Lite_TurnTagToBack = 5
        }

        /// <summary>
        /// Logger named after the declaring class, used only to report video load failures.
        /// </summary>
        private static readonly log4net.ILog _logManager = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //Kiosk
        private const string CK_KioskPutTagText = "1. Abra a gaveta, coloque a plaquinha no local correto.\r\n2. Feche a gaveta e pressione prosseguir.";
        private const string CK_KioskRemoveTagText = "1. Abra a gaveta, remova a plaquinha.\r\n2. Feche a gaveta e pressione prosseguir.";

        //Lite
        private const string CK_LitePutTagText = "1. Retire o berço da gravadora, coloque a plaquinha no berço de acordo com o modelo da mesma.\r\n2. Coloque o berço de volta na gravadora.";
        private const string CK_LiteRemoveTagText = "1. Remova o berço e a plaquinha da gravadora.";
        private const string CK_LiteTurnTagToBack = "1. Remova o berço com a plaquinha gravada.\r\n2. Vire a plaquinha para gravar o verso e coloque novamente na gravadora.";

        /// <summary>
        /// Timeout value handed to the TimedWindow base constructor; when it expires,
        /// TimeoutFunction runs ReturnToStart.
        /// </summary>
        private const int CK_WaitForClose = 120;

        /// <summary>
        /// Set by the worker the first time the door is seen open and never reset. From then on,
        /// each loop pass also checks for the door closing.
        /// </summary>
        private bool _openedOnce;
        private BackgroundWorker _bgChecker = new BackgroundWorker();
        /// <summary>
        /// Loop flag for StartCheck, written on the UI thread by ReturnToStart and Continue and
        /// read on the worker thread.
        /// </summary>
        private bool _run = true;
        private Behavior CurrentBehavior { get; set; }
        private Tag _currentTag;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Order matters here: InitializeComponent must run before SetLayout and AjustText, because
        /// they write to controls it creates.
        /// </summary>
        public Media(Tag currentTag, Behavior behavior)
            : base(CK_WaitForClose)
        {
            this.TimeoutFunction += ReturnToStart;
            CurrentBehavior = behavior;
            this._currentTag = currentTag;
            InitializeComponent();
            SetLayout();
            AjustText();
            // Only Kiosk_PutTag keeps the timer running, so every other behavior leaves the window
            // open until the user continues.
            if (behavior != Behavior.Kiosk_PutTag)
            {
                this.StopTimer();
            }
            // The door-polling handler is attached only on machines with a drawer; the worker
            // itself is started later in TimedWindow_Loaded.
            if (CurrentMachine.HasDrawer)
            {
                _bgChecker.DoWork += _bgChecker_DoWork;
            }
            // With video on and sound off, the player still plays but muted.
            if (UI.Properties.Settings.Default.EnableVideo && !Settings.Default.EnableSound)
            {
                wmpInstructions.Volume = 0;
            }
            // On Kiosk machines the button starts hidden and is shown by StartCheck once the door
            // has been opened and closed again.
            if (CurrentMachine.Type == MachineType.Kiosk)
            {
                btnContinue.Visibility = Visibility.Hidden;
            }

        }

        #endregion

        #region Events

        void _bgChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            StartCheck();
        }
        #endregion

        #region Methods

        private void SetLayout()
        {
            // The video host and the no-video grid always get opposite visibility, so exactly one
            // of the two layouts shows.
            wfhInstructions.Visibility = vwbInstructions.Visibility =
                (UI.Properties.Settings.Default.EnableVideo) ? Visibility.Visible : Visibility.Collapsed;
            gridNoVideo.Visibility = (!UI.Properties.Settings.Default.EnableVideo) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ReturnToStart()
        {
            // Clearing _run lets the StartCheck loop end after its current pass before the worker
            // is disposed.
            _run = false;
            _bgChecker.Dispose();
            this.Close();
        }

        private void AjustText()
        {
            // A Behavior value outside the five cases leaves the text empty.
            string instructions = string.Empty;
            switch (CurrentBehavior)
            {
                case Behavior.Kiosk_PutTag:
                    instructions = CK_KioskPutTagText;
                    break;
                case Behavior.Kiosk_RemoveTag:
                    instructions = CK_KioskRemoveTagText;
                    break;
                case Behavior.Lite_PutTag:
                    instructions = CK_LitePutTagText;
                    break;
                case Behavior.Lite_RemoveTag:
                    instructions = CK_LiteRemoveTagText;
                    break;
                case Behavior.Lite_TurnTagToBack:
                    instructions = CK_LiteTurnTagToBack;
                    break;
            }
            // Both labels get the same text, so the steps show whichever layout SetLayout made
            // visible.
            lblInstructionsNoVideo.Text = lblInstructions.Text = instructions;
        }

        private void ShowMedia()
        {
            // The configured path from GetVideo goes through SoftwareInfo.GetAbsolutePathFor
            // before it becomes the player's Source.
            wmpInstructions.Source = BelbeTra.VendingMachines.Tagging.UI.Utils.SoftwareInfo.GetAbsolutePathFor(GetVideo(CurrentBehavior));
            wmpInstructions.Play();
        }

        /// <summary>
        /// Picks a settings key by behavior and tag shape, starting from the Bone key. Each later
        /// shape check overwrites the one before, so for Lite behaviors the order of precedence is
        /// Army, Heart, BigMedal, then Medal. For example, a tag with both IsMedal and IsArmy set
        /// gets the Army video. Kiosk behaviors only choose between Bone and Medal. Returns null
        /// for a behavior not in the switch.
        /// </summary>
        private string GetVideo(Behavior behavior)
        {
            string videoPath = null;
            switch (behavior)
            {
                case Behavior.Kiosk_PutTag:
                    videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_KioskPutTagBone"];
                    if(_currentTag.IsMedal)
                    {
                       videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_KioskPutTagMedal"];
                    }
                    break;
                case Behavior.Kiosk_RemoveTag:
                    videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_KioskRemoveTagBone"];
                    if (_currentTag.IsMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_KioskRemoveTagMedal"];
                    }
                    break;
                case Behavior.Lite_PutTag:
                    videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LitePutTagBone"];
                    if (_currentTag.IsMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LitePutTagMedal"];
                    }
                    if (_currentTag.IsBigMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LitePutTagBigMedal"];
                    }
                    if (_currentTag.IsHeart)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LitePutTagHeart"];
                    }
                    if (_currentTag.IsArmy)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LitePutTagArmy"];
                    }
                    break;
                case Behavior.Lite_RemoveTag:
                    videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteRemoveTagBone"];
                    if (_currentTag.IsMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteRemoveTagMedal"];
                    }
                    if (_currentTag.IsBigMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteRemoveTagBigMedal"];
                    }
                    if (_currentTag.IsHeart)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteRemoveTagHeart"];
                    }
                    if (_currentTag.IsArmy)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteRemoveTagArmy"];
                    }
                    break;
                case Behavior.Lite_TurnTagToBack:
                    videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteTurnTagBone"];
                    if (_currentTag.IsMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteTurnTagMedal"];
                    }
                    if (_currentTag.IsBigMedal)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteTurnTagBigMedal"];
                    }
                    if (_currentTag.IsHeart)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteTurnTagHeart"];
                    }
                    if (_currentTag.IsArmy)
                    {
                        videoPath = CurrentMachine.SpecificMachineSettings["VideoPath_LiteTurnTagArmy"];
                    }
                    break;
            }
            return videoPath;
        }

        /// <summary>
        /// Runs on the worker thread, so every button change is sent to the UI thread through
        /// Dispatcher.Invoke. Each pass waits for the door to open and then, once it has opened at
        /// least once, for it to close. Opening hides the button and closing shows it again, so the
        /// user can only continue with the door shut.
        /// </summary>
        private void StartCheck()
        {
            while (_run)
            {
                if (CurrentMachine.TagPrinter.WaitDoorOpen(10))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            btnContinue.Visibility = Visibility.Hidden;
                        }));
                    _openedOnce = true;
                }
                if (_openedOnce && CurrentMachine.TagPrinter.WaitDoorClose(10))
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        btnContinue.Visibility = Visibility.Visible;
                    }));
                }
            }
        }

        /// <summary>
        /// Stops and disposes the player, then forces a garbage collection and waits for
        /// finalizers, so the player's resources are reclaimed while the window closes.
        /// </summary>
        private void CleanUpVideos()
        {
            wmpInstructions.Stop();
            wmpInstructions.Dispose();
            wmpInstructions = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// With a drawer, waits 500 ms and then requires the door to be reported closed before
        /// locking it, stopping the worker and closing. If the door is not closed, the method
        /// returns and the window stays open. Without a drawer it simply closes.
        /// </summary>
        private void Continue()
        {
            if (CurrentMachine.HasDrawer)
            {
                Thread.Sleep(500);
                if (CurrentMachine.TagPrinter.WaitDoorClose(10))
                {
                    CurrentMachine.TagPrinter.LockDoor();
                    _run = false;
                    _bgChecker.Dispose();
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }
        #endregion

        #region Events

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        private void TimedWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter acts like the continue button, so it does nothing while the button is hidden.
            if (e.Key == Key.Enter && btnContinue.Visibility == Visibility.Visible)
            {
                Continue();
            }
        }

        private void TimedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the Kiosk behaviors need door monitoring; Lite behaviors can continue right
            // away.
            if (CurrentBehavior == Behavior.Kiosk_PutTag || CurrentBehavior == Behavior.Kiosk_RemoveTag)
            {
                _bgChecker.RunWorkerAsync();
            }
            else
            {
                btnContinue.Visibility = Visibility.Visible;
            }
            if (UI.Properties.Settings.Default.EnableVideo)
            {
                ShowMedia();
            }
        }

        void videoElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Failures are only logged; the window stays usable through the text instructions.
            _logManager.ErrorFormat("Erro carregando vídeo na classe {0}, Detalhes: {1}", this.GetType().Name, e.ErrorException.ToString());
        }

        private void TimedWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cleanup runs only when video is enabled, matching TimedWindow_Loaded, which starts
            // the player only in that case.
            if (UI.Properties.Settings.Default.EnableVideo)
            {
                this.CleanUpVideos();
            }
        }

        #endregion
    }
}
