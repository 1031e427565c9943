/*
 * Decides which product a tag is made for, then hands off to the presentation or customization
 * window. On load it shows an error panel if an expected controller is not connected, otherwise
 * Start picks one of three modes. In auto-identify mode the product reader is turned on and its
 * OnProductReceived event stores the card, which a thread-pool timer polls before moving to
 * TagPresentation on the UI thread. PetScribber machines go straight to TagCustomization with the
 * default product. Other machines loop between the product selector and TagPresentation until a
 * tag is accepted or the user goes back. StopAll halts the reader, polling, timeout and videos,
 * and closing the window also releases the videos.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Extensions;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using System.Threading;
using System.ComponentModel;
using BelbeTra.VendingMachines.Tagging.UI.Utils;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Objects;
using BelbeTra.VendingMachines.Tagging.Utils;

namespace BelbeTra.VendingMachines.Tagging.UI
{
	/// <summary>
	/// Interaction logic for IdentifyProduct.xaml
	/// </summary>
    public partial class IdentifyProduct : TimedWindow
    {
        private static readonly log4net.ILog _logManager = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private DateTime dtStartMouseDown;
        private const int CK_WaitForClose = 30;
        private const string CK_ErrorShowingProduct = "Error trying to show the product;";
        private const string CK_ErrorStartingReader = "Error trying to start the product reader.";
        private const string CK_ProductNotFoundError = "Error loading product code {0} presentation.";
        private const string CK_ProductNotFoundMessage = "Produto não encontrado!";
        private const string CK_ErrorStartingReaderWarning = "Não foi possível comunicação com o painel de controle.\r\nProcure o suporte!";
        /// <summary>
        /// Set when the product selector returns no product, which makes Start close this window.
        /// </summary>
        public bool BackRequested { get; private set; }
        
        /// <summary>
        /// Holds the last processed card ID, so the same card is not presented twice in a row.
        /// </summary>
        private string _lastCardCode = String.Empty; 
        /// <summary>
        /// Seconds a press must last before the control panel appears.
        /// </summary>
        int CK_TimeToHoldToShowPanel = 3;
        /// <summary>
        /// Seconds the control panel stays visible.
        /// </summary>
        int CK_TimeShowingPanel = 5;
        System.Threading.Timer _tmrCheckCard;
        /// <summary>
        /// Polling period in milliseconds for CheckCardToRead.
        /// </summary>
        int CK_CheckCardTime = 100;

        public IdentifyProduct()
            : base(CK_WaitForClose)
        {
            InitializeComponent();
            // The first poll runs after 1000 ms and then every 100 ms; the callbacks run on a
            // thread-pool thread, which is why CheckCardToRead goes through the Dispatcher for UI
            // work.
            _tmrCheckCard = new Timer(CheckCardToRead, null, 1000, CK_CheckCardTime);
            TimeoutFunction += ReturnToStart;
            // With MaxValue, Now minus the start time is negative, so a release without a recorded
            // press never opens the panel.
            dtStartMouseDown = DateTime.MaxValue;
            _logManager.Enable();
        }

        /// <summary>
        /// The reader is only turned off in auto-identify mode because only that mode turned it on.
        /// </summary>
        private void ReturnToStart()
        {
            if (CurrentMachine.AutoIdentifyProduct)
            {
                CurrentMachine.TagPrinter.TurnProductReaderOff();
            }
            TimedOut = true;
            Close();
        }

        private void Start()
        {
            if (CurrentMachine.AutoIdentifyProduct)
            {
                StartVideos();
                CurrentMachine.TagPrinter.OnProductReceived += OnProductReceived;
                CurrentMachine.TagPrinter.TurnProductReaderOn();
            }
            else
            {
                if (CurrentMachine.Type == MachineType.PetScribber)
                {
                    StartPetScribber();
                }
                else
                {
                    bool acceptable = false;
                    string product = null;

                    this.Hide();

                    // The previous choice is passed back to the selector. A rolled-back
                    // presentation (ShowTag false) reopens the selector, while a null product sets
                    // BackRequested and leaves the loop. An accepted tag has already closed this
                    // window inside ShowTag.
                    do
                    {
                        product = ShowProductSelector(product);

                        if (product == null)
                        {
                            BackRequested = true;
                            break;
                        }

                        acceptable = ShowTag(Guid.NewGuid().ToString(), product);
                    }
                    while (!acceptable);

                    if (BackRequested)
                    {
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when back was requested; otherwise it returns the chosen product or, if
        /// none was chosen, the DefaultProduct setting.
        /// </summary>
        private string ShowProductSelector(string lastProduct = null)
        {
            SelectProductLite winPS = new SelectProductLite(lastProduct);
            winPS.ShowDialog();

            return (winPS.BackRequested) ? null : winPS.CurrentProduct ?? CurrentMachine.SpecificMachineSettings["DefaultProduct"];
        }

        /// <summary>
        /// An unknown default product code is logged with its code and thrown; Window_Loaded's
        /// catch then shows the error panel. Each tag gets a fresh Guid as its card code.
        /// </summary>
        private void StartPetScribber()
        {
            String pCode = CurrentMachine.SpecificMachineSettings["DefaultProduct"];
            var prod = BDHelper.GetProductByCode(pCode);

            if (prod == null)
            {
                _logManager.ErrorFormat(CK_ProductNotFoundError,pCode);
                throw new Exception(CK_ProductNotFoundMessage);
            }

            Tag newTag = prod.ToTag();
            newTag.CardCode = Guid.NewGuid().ToString();

            StopAll();
            NextWindow = new TagCustomization(newTag);
            NextWindow.ShowDialog();
            TimedOut = NextWindow.TimedOut;
            this.Close();
        }

        private void StartVideos()
        {
            dogSmellingVideo.Source = SoftwareInfo.GetAbsoluteUriFor(CurrentMachine.SpecificMachineSettings["VideoPath_KioskDogSmelling"]);
            instructionsVideo.Source = SoftwareInfo.GetAbsoluteUriFor(CurrentMachine.SpecificMachineSettings["VideoPath_KioskReadProduct"]);

            dogSmellingVideo.Play();
            instructionsVideo.Play();
        }

        /// <summary>
        /// Stops everything and hides this window before the modal presentation, then copies its
        /// TimedOut. On Rollback it returns false without closing, so the caller decides what comes
        /// next; otherwise it closes this window and returns true.
        /// </summary>
        private bool ShowTag(String cardCode, String productCode)
        {
            StopAll();
            _logManager.DebugFormat("Presenting tag with productCode {0}, and cardCode {1}", productCode, cardCode);

            this.Hide();
            NextWindow = new TagPresentation(cardCode, productCode);
            NextWindow.ShowDialog();
            TimedOut = NextWindow.TimedOut;

            if (NextWindow.Rollback) return false;

            this.Close();

            return true;
        }

        /// <summary>
        /// Change(-1, -1) disables the polling timer. The null checks cover videos already released
        /// by CleanUpVideos.
        /// </summary>
        private void StopAll()
        {
            if (CurrentMachine.AutoIdentifyProduct)
            {
                CurrentMachine.TagPrinter.TurnProductReaderOff();
                CurrentMachine.TagPrinter.OnProductReceived -= OnProductReceived;
            }
            _tmrCheckCard.Change(-1, -1);
            StopTimer();

            if (instructionsVideo != null)
            {
                instructionsVideo.Stop();
            }

            if (dogSmellingVideo != null)
            {
                dogSmellingVideo.Stop();
            }
        }

        /// <summary>
        /// Stopping the timeout keeps the error panel on screen until the restart or shutdown
        /// button is used.
        /// </summary>
        private void ShowError()
        {
            textBlock.Text = CK_ErrorStartingReaderWarning;
            controlPanel.Visibility = Visibility.Visible;
            StopTimer();
        }

        /// <summary>
        /// Stops, disposes and drops both media elements, then forces a collection and waits for
        /// finalizers once they are unreferenced.
        /// </summary>
        private void CleanUpVideos()
        {
            dogSmellingVideo.Stop();
            dogSmellingVideo.Dispose();
            dogSmellingVideo = null;

            instructionsVideo.Stop();
            instructionsVideo.Dispose();
            instructionsVideo = null;
            
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The wait runs on a background delegate so the UI thread is not blocked for 5 seconds;
        /// the hide goes through Dispatcher.Invoke because the panel belongs to the UI thread.
        /// </summary>
        private void ShowControlPanel()
        {
            controlPanel.Visibility = Visibility.Visible;

            new Action(
                () =>
                    {
                        Thread.Sleep(CK_TimeShowingPanel * 1000);
                        this.Dispatcher.Invoke(new Action( () => controlPanel.Visibility = Visibility.Hidden));
                    }
                    ).BeginInvoke(null, null);
        }

        /// <summary>
        /// The timer is disabled at entry so polls cannot overlap, and it is re-armed only when no
        /// card is pending. Once a card is taken, polling stays stopped, including when its ID
        /// matches _lastCardCode. The card is cloned under its own lock so the rest works on a
        /// stable snapshot.
        /// </summary>
        private void CheckCardToRead(object state)
        {
            _tmrCheckCard.Change(-1, -1);
            if (_currentCard != null)
            {
                CardInfo currCard = null;
                var pendingCard = _currentCard;

                lock (pendingCard)
                {
                   currCard = pendingCard.Clone();
                }

                // Cleared only if the reader has not delivered a newer card meanwhile.
                Interlocked.CompareExchange(ref _currentCard, null, pendingCard);

                if (currCard.CardID != _lastCardCode)
                {
                    _lastCardCode = currCard.CardID;

                    // A card with reads left is debited before its tag is shown; a card without
                    // any shows a message instead and then returns to start.
                    if (currCard.ReadAvailable > 0)
                    {
                        CurrentMachine.TagPrinter.DebitCard();

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // This hidden window can no longer wait for a card, so a rolled-back
                            // presentation closes it, as going back does on the selector.
                            if (!ShowTag(currCard.CardID, currCard.Product))
                            {
                                Close();
                            }
                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            StopAll();
                            new MsgBox("Este cartão não pode mais ser utilizado para gravação de plaquinhas.").Show();
                        }));
                        // The message is shown for 5 seconds while this polling thread waits, then
                        // the window returns to start.
                        System.Threading.Thread.Sleep(5000);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MsgBox.CloseCurrent();
                            ReturnToStart();
                        }));

                    }
                }
            }
            else
            {
                _tmrCheckCard.Change(CK_CheckCardTime, CK_CheckCardTime);
            }
        }

        /// <summary>
        /// Written by the reader event and read and cleared by the polling thread.
        /// </summary>
        CardInfo _currentCard;

        /// <summary>
        /// Keeps only the latest card; a delivery that arrives before the next poll replaces any
        /// card not yet taken.
        /// </summary>
        private void OnProductReceived(CardInfo data)
        {
            try
            {
                _currentCard = data;
            }
            catch (Exception ex)
            {
                _logManager.Error(CK_ErrorStartingReader, ex);
            }
        }

        /// <summary>
        /// StopAll runs before the videos are released, because it still calls Stop on them when
        /// they are present.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopAll();
            CleanUpVideos();
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            Win32Utils.Restart();
        }

        private void btnShutdown_Click(object sender, RoutedEventArgs e)
        {
            Win32Utils.ShutDown();
        }

        /// <summary>
        /// A press records its time and the matching release compares against it: a release 4 s
        /// later exceeds 3 and opens the panel, while exactly 3 s does not.
        /// </summary>
        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dtStartMouseDown = DateTime.Now;
        }

        private void LayoutRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dtStartMouseDown).TotalSeconds > CK_TimeToHoldToShowPanel)
            {
                ShowControlPanel();
            }
        }

        private void LayoutRoot_TouchDown(object sender, TouchEventArgs e)
        {
            dtStartMouseDown = DateTime.Now;
        }

        private void LayoutRoot_TouchUp(object sender, TouchEventArgs e)
        {
            if (DateTime.Now.Subtract(dtStartMouseDown).TotalSeconds > CK_TimeToHoldToShowPanel)
            {
                ShowControlPanel();
            }
        }

        /// <summary>
        /// Any exception from the connection checks or from Start shows the error panel and is
        /// logged.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try 
            {
                // The error panel appears when the controller or the CNC controller is expected but
                // not connected.
                if ((this.CurrentMachine.HasController 
                    && !this.CurrentMachine.TagPrinter.IsControllerConnected)
                    || (this.CurrentMachine.HasCNCController
                    && !this.CurrentMachine.TagPrinter.IsCNCConnected))
                {
                    ShowError();
                }
                else
                {
                    Start();
                }
            }
            catch (Exception err)
            {
                ShowError();
                _logManager.Error(CK_ErrorStartingReader, err);
            }

        }

        /// <summary>
        /// Only logs the failure with this window's type name; playback is not retried.
        /// </summary>
        private void videoElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            _logManager.ErrorFormat("Erro carregando vídeo na classe {0}, Detalhes: {1}", this.GetType().Name, e.ErrorException.ToString());
        }
    }
}
