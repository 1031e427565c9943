/*
 * Shows the kiosk start screen, with either an intro video or a static layout as the settings
 * choose. A background wait polls the database until products exist, and also waits for any sync
 * that is still running. Only then does the screen show its touch prompt and hook up touch and
 * click. A touch, a click or Enter hides this window and runs IdentifyProduct as a modal dialog.
 * Afterwards a timeout restarts the intro video on this screen; any other return closes the
 * window.
 */
using log4net;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using BelbeTra.VendingMachines.Tagging.UI.Properties;
using BelbeTra.VendingMachines.Tagging.UI.Utils;
using System;
using System.ComponentModel;
using System.Windows;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: BaseWindow
    {
        private static readonly ILog _logManager = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string CK_Loading = "Seja bem vindo!\nAguarde enquanto carregamos os dados iniciais...";
        private const string CK_TouchToStart = "Toque para Iniciar";
        private const string CK_ErrorLoadingIdentifyProduct = "Error trying to open Identify Product";

        private IdentifyProduct _nextWindow;

        private string InstructionsText
        {

            set {
                // Both labels get the same text so that the visible one, video or no-video layout,
                // shows the prompt.
                lblTouchToStart.Text = lblTouchToStartNoVideo.Text = value;
            }

        }

        public MainWindow()
        {
            InitializeComponent();
            SetLayout();

            //Start video 
            if (Settings.Default.EnableVideo)
                SetupVideo();

            InstructionsText = CK_Loading;

            // Runs WaitForProducts off the UI thread and calls ProductsOk when it finishes, so the
            // window stays responsive while data loads.
            new Action(WaitForProducts).BeginInvoke(ProductsOk, null);

            // Machines without a front image get no settings control.
            if (Settings.Default.MachineType == (int)Tagging.Core.MachineType.NO_FRONT_IMAGE)
                vbSettings.Visibility = Visibility.Hidden;
        }

        private void SetupVideo()
        {
            wmpPresentation.Source = SoftwareInfo.GetAbsoluteUriFor(Settings.Default.VideoPath_Intro);
            // Video load errors are only logged, with the configured path and the player's
            // message.
            wmpPresentation.ErrorOccurred += (message) =>
                _logManager.ErrorFormat("Error loading video [{0}] : {1}", Settings.Default.VideoPath_Intro, message);

            if (!Settings.Default.EnableSound)
                wmpPresentation.Volume = 0;
        }

        private void SetLayout()
        {
            // Collapsed takes no layout space, so only one of the video and no-video layouts
            // occupies the window.
            wfhPresentation.Visibility = vwbInstructions.Visibility = 
                Settings.Default.EnableVideo ? Visibility.Visible : Visibility.Collapsed;
            gridNoVideo.Visibility  = !Settings.Default.EnableVideo ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ProductsOk(IAsyncResult ar)
        {
            // ProductsOk runs on the background callback thread, so UI changes and handler hookups
            // must be marshalled to the dispatcher.
            Dispatcher.Invoke(() =>
            {
                InstructionsText = CK_TouchToStart;

                // Touch and video-click handlers are attached only here, so touching the grid or
                // clicking the video before products are ready does nothing.
                grid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Window_OnTouch);
                // CleanUpVideos sets the player to null, so the Click hookup is guarded.
                if (wmpPresentation != null)
                    wmpPresentation.Click += this.WmpPresentation_Click;
            }
            );

        }

        private void WaitForProducts()
        {
            // The sync wait runs only if the database was empty at first. If products existed from
            // the start, a running sync is not waited for.
            bool hadNoProducts = false;
            while (BelbeTra.VendingMachines.Tagging.Core.Data.BDHelper.HasNoProducts())
            {
                hadNoProducts = true;
                System.Threading.Thread.Sleep(200);
            }

            if(hadNoProducts && SyncManager.CurrentSyncManager != null && SyncManager.CurrentSyncManager.Syncing)
            {
                // CurrentSyncManager is re-read on every pass because it can become null while the
                // loop waits.
                while (SyncManager.CurrentSyncManager != null && SyncManager.CurrentSyncManager.Syncing)
                    System.Threading.Thread.Sleep(100);
            }
        }

        private void ShowIdentifyProduct()
        {


            if (Settings.Default.EnableVideo)
            {
                // With video on, playback stops before the next screen and background sound starts
                // in its place.
                wmpPresentation.Stop();
                StartSound();
            }
            this.Hide();

            _nextWindow = new IdentifyProduct();
            try

            {
                // ShowDialog blocks until the whole product flow returns. If it throws
                // Win32Exception, the error is logged and this window shown again.
                _nextWindow.ShowDialog();
                // The window is shown again on success and on Win32Exception; any other exception
                // bypasses the rest of this method and reaches KeyPressed.
                this.Show();
            }
            catch (Win32Exception ex)
            {
                _logManager.Error(CK_ErrorLoadingIdentifyProduct, ex);
                this.Show();
            }

            // TimedOut is read before the reference is dropped. The forced collection then runs
            // with nothing here still holding the dialog.
            var timedOut = _nextWindow.TimedOut;
            _nextWindow = null; //clean up...

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // A timed-out flow returns to the restarted intro video. A flow that ended any other
            // way closes this start window.
            if (timedOut)
                Reload();
            else
                this.Close();
        }

        private static void StartSound()
        {
            if (Settings.Default.EnableSound)
                App.BackgroundSound.Play();
        }

        private void Reload()
        {
            wmpPresentation.Stop();
            wmpPresentation.Play();
        }

        private void CleanUpVideos()
        {
            wmpPresentation.Stop();
            wmpPresentation.Dispose();
            wmpPresentation = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// KeyPressed is the shared entry for touch, video click and Enter. It logs any exception
        /// so the failure does not escape the input handler.
        /// </summary>
        private void KeyPressed()
        {
            try
            {
                ShowIdentifyProduct();
            }
            catch (Exception e)
            {
                _logManager.Error(CK_ErrorLoadingIdentifyProduct, e);
            }
        }

        void WmpPresentation_Click(object sender, EventArgs e)
        {
            KeyPressed();
        }

        private void Window_OnTouch(object sender, RoutedEventArgs rea)
        {
            KeyPressed();
        }

        private void BaseWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                KeyPressed();
            }
        }

        private void video_Click(object sender, EventArgs e)
        {
            KeyPressed();
        }

        /// <summary>
        /// Video is stopped and disposed only when enabled. After this, the player reference is
        /// null.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Settings.Default.EnableVideo)
                CleanUpVideos();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.Default.EnableVideo)
                Reload();
        }

        /// <summary>
        /// The settings dialog is modal. If it reports changed settings, this window closes.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new GeneralSettings();
            wnd.ShowDialog();
            if (wnd.SettingsChanged)
                this.Close();
        }

    }
}
