/*
 * Brings up the engraving machine and then repeatedly hosts the main window until the startup
 * window closes. The constructor loads the database and font replacements. Window_Loaded starts
 * MainLoop on a background thread. In each pass, StartUpMachine builds connection info from user
 * settings, may auto-detect ports and machine type through DetectMachine, creates the current
 * machine, wires up syncing and runs its startup routine. The main window is then shown modally on
 * the UI thread through the dispatcher, and the machine is disposed when it closes. The loop ends
 * once _loopRunning is cleared by Abort or by the window closing.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using log4net;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Core.Exceptions;
using BelbeTra.VendingMachines.Tagging.Core.Utils;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using BelbeTra.VendingMachines.Tagging.UI.Utils;
using BelbeTra.VendingMachines.Tagging.Utils;
using static BelbeTra.VendingMachines.Tagging.Utils.ExtensionMethods;
using MachineInfo = BelbeTra.VendingMachines.Tagging.UI.Core.MachineInfo;
using ObjectsMachineInfo = BelbeTra.VendingMachines.Tagging.Objects.MachineInfo;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    ///     Lógica interna para StartUp.xaml
    /// </summary>
    public partial class StartUp : BaseWindow
    {
        #region PRIVATE

        private static readonly ILog _logManager = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Baud rates handed to CNC port detection; the controller is only probed at the single
        /// rate below.
        /// </summary>
        private static readonly int[] CK_BaudRates_For_CNC = { 9600, 57600 };

        private static readonly int[] CK_BaudRates_For_Controller = { 115200 };

        /// <summary>
        /// Main window shown modally by LoadMainWindow; the reference is cleared before each new
        /// one is created.
        /// </summary>
        private MainWindow _nextWindow;

        /// <summary>
        ///     Controla o looping na thread de inicialização.
        ///     <para>
        ///         Este controle é utilizado para permitir que o looping de inicialização seja interrompido caso alguma falha grave
        ///         aconteça durante o processo...
        ///     </para>
        /// </summary>
        private volatile bool _loopRunning = true;

        private void ForceLoadDatabases()
        {
            _logManager.Debug("Forcing load database...");
            BDHelper.LoadDatabase();
        }

        /// <summary>
        ///     Construtor básico da janela (inicia a inicialização).
        /// </summary>
        public StartUp()
        {
            InitializeComponent();
            // The database is loaded here, before Window_Loaded starts the startup loop.
            ForceLoadDatabases();
            // The setting holds replacements separated by semicolons, e.g. "A;B" gives two
            // entries.
            FontReplacementList.CurrentlyList.SetReplacements(
                Properties.Settings.Default.FontReplacements.Split(';')
            );
        }

        ~StartUp()
        {
        }

        private void StartUpMachine()
        {
            // Starts from the saved type, CNC port and baud rate; the controller port is left
            // unset so the check further down can tell whether detection filled it.
            var connectionInfo = new MachineInfo.MachineConnectionInfo
            {
                MachineType = (MachineType)Properties.Settings.Default.MachineType,
                CNCCOMPort = Properties.Settings.Default.CNCComPort,
                CNCBaudRate = Properties.Settings.Default.CNCBaudRate
            };

            // Auto-detection is skipped for Pequeno machines, so they use the saved settings as
            // they are.
            if (Properties.Settings.Default.AutoDetectCOMPorts &&
                connectionInfo.MachineType != MachineType.Pequeno)
                DetectMachine(ref connectionInfo);

            // The machine is created only after detection, because detection may change the type.
            MachineInfo.CreateMachine(connectionInfo.MachineType, new TagPrinter());

            // A controller that detection did not set up uses the port and baud rate of the
            // per-type settings.
            if (MachineInfo.CurrentMachine.HasController && connectionInfo.ControllerCOMPort == null)
            {
                connectionInfo.ControllerCOMPort = MachineInfo.CurrentMachine.SpecificMachineSettings["ControllerComPort"];
                connectionInfo.ControllerBaudRate =
                    MachineInfo.CurrentMachine.SpecificMachineSettings.SettingAs<int>("ControllerBaudRate");
            }

            // For these types, syncing waits for the CNC connection so the machine info read from
            // the printer can be sent. The handler does nothing if no sync manager exists when the
            // event fires.
            if (connectionInfo.MachineType == MachineType.Medio ||
                connectionInfo.MachineType == MachineType.MedioPlus ||
                connectionInfo.MachineType == MachineType.V4)
            {
                SyncManager.Create();
                MachineInfo.CurrentMachine.TagPrinter.OnCNCConnected += () =>
                {
                    if (SyncManager.CurrentSyncManager != null)
                    {
                        var machineInfo = MachineInfo.CurrentMachine.TagPrinter.GetMachineInfo();
                        machineInfo.SoftwareVersion = SoftwareInfo.GetSoftwareVersionString();
                        machineInfo.SoftwareVersionDate = SoftwareInfo.GetVersionDate();
                        SyncManager.CurrentSyncManager.Run(machineInfo);
                    }
                };
            }
            else if (connectionInfo.MachineType == MachineType.Pequeno)
            {
                SyncManager.Create();
                SyncManager.CurrentSyncManager.Run(new ObjectsMachineInfo
                {
                    SerialNumber = "MPPV4-000666",
                    EngravingsStarted = 663,
                    EngravingsEnded = 570,
                    JobsExecuted = 830,
                    FirmwareVersion = "1.0",
                    SoftwareVersionDate = SoftwareInfo.GetVersionDate(),
                    SoftwareVersion = SoftwareInfo.GetSoftwareVersionString() + ".V",
                    Hash = "MACHINE_HASH_PLACEHOLDER"
                });
            }

            // Runs after the connection handler above is attached, so a CNC connection raised
            // during startup reaches it.
            MachineInfo.CurrentMachine.StartupRoutine(
                new StartupParameters(
                    connectionInfo.ControllerCOMPort,
                    connectionInfo.ControllerBaudRate,
                    connectionInfo.CNCCOMPort,
                    connectionInfo.CNCBaudRate,
                    Properties.Settings.Default.BezierPointsPerCurve,
                    Properties.Settings.Default.EngravingPressure,
                    Properties.Settings.Default.EngravingThickness,
                    Properties.Settings.Default.CNCDebug
                )
            );
        }

        /// <summary>
        /// Probes serial ports for the CNC and keeps each saved value detection did not find; e.g.
        /// a detected port with no baud rate keeps the saved rate. The reported software version
        /// picks the type by prefix: MPPV3 gives MedioPlus, MPPV4 gives V4 and MPPV2 gives Medio.
        /// Any other version, or none, leaves the type unchanged. Passed by ref so the caller's
        /// connection info receives the changes.
        /// </summary>
        private static void DetectMachine(ref MachineInfo.MachineConnectionInfo currentConnectionInfo)
        {
            var (port, baudRate, softVersion) = ChipDetectionUtils.DetectCNCPort(CK_BaudRates_For_CNC);

            currentConnectionInfo.CNCCOMPort = port ?? currentConnectionInfo.CNCCOMPort;
            currentConnectionInfo.CNCBaudRate = baudRate ?? currentConnectionInfo.CNCBaudRate;

            if (softVersion == null)
                return;

            if (softVersion.StartsWith("MPPV3"))
            {
                currentConnectionInfo.MachineType = MachineType.MedioPlus;
                return;
            }

            if (softVersion.StartsWith("MPPV4"))
            {
                currentConnectionInfo.MachineType = MachineType.V4;
                return;
            }

            // Only Medio gets its controller set up here. The per-type settings give the fallback
            // port and rate, and then a probe at 115200 overrides whatever it finds. Setting
            // ControllerCOMPort also keeps StartUpMachine from reloading it.
            if (softVersion.StartsWith("MPPV2"))
            {
                currentConnectionInfo.MachineType = MachineType.Medio;
                var settings =
                    SettingsUtils.MachineSettingsFor(currentConnectionInfo.MachineType);
                currentConnectionInfo.ControllerCOMPort = settings.Settings["ControllerComPort"];
                currentConnectionInfo.ControllerBaudRate =
                    settings.Settings.SettingAs<int>("ControllerBaudRate");

                var (controllerPort, controllerBaudRate) = ChipDetectionUtils.DetectControllerPort(CK_BaudRates_For_Controller);
                currentConnectionInfo.ControllerCOMPort = controllerPort ?? currentConnectionInfo.ControllerCOMPort;
                currentConnectionInfo.ControllerBaudRate = controllerBaudRate ?? currentConnectionInfo.ControllerBaudRate;
            }
        }

        #region CONSTANTES

        private const string CK_ErrorOnConnection = "Setup Error";

        private const string CK_ErrorOnTimeout = "Controller Timeout Setup Error";
        private const string CK_TitleError = "Algo não está certo...";

        #endregion CONSTANTES

        private void LoadMainWindow()
        {
            // Pending sync data is pushed asynchronously on a thread-pool thread so building the
            // main window is not delayed.
            if (SyncManager.CurrentSyncManager != null)
                new Action(SyncManager.CurrentSyncManager.ForceSendNow).BeginInvoke(null, null);

            _logManager.Debug("Creating main window...");

            // The previous window reference is dropped, and a full collection runs with its
            // pending finalizers before a new window is built.
            _nextWindow = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();

            _logManager.Disable();
            Hide();

            _nextWindow = new MainWindow();
            // ShowDialog blocks until the main window closes; the startup window stays hidden
            // meanwhile and is shown again afterwards.
            _nextWindow.ShowDialog();

            Show();
        }

        /// <summary>
        /// Runs on a background thread. Each pass sets up the machine and blocks in
        /// Dispatcher.Invoke while the main window is open. It then disposes the machine and waits
        /// 2.5 seconds before starting again.
        /// </summary>
        private void MainLoop()
        {
            while (_loopRunning)
                try
                {
                    StartUpMachine();

                    Dispatcher.Invoke(() =>
                    {
                        txtInstructions.Visibility = Visibility.Hidden;
                        LoadMainWindow();
                        txtInstructions.Visibility = Visibility.Visible;
                    });

                    MachineInfo.CurrentMachine?.Dispose();

                    Thread.Sleep(2500);
                }
                catch (MachineNotConnectedException ex)
                {
                    // The machine created in this pass holds its ports open until disposed.
                    MachineInfo.CurrentMachine?.Dispose();

                    // OK retries the whole startup pass; Cancel ends the loop and closes the
                    // window.
                    if (MessageBox.Show(ex.Message, CK_TitleError, MessageBoxButton.OKCancel) ==
                        MessageBoxResult.OK)
                        continue;

                    Abort();
                }
                catch (Exception)
                {
                    // Any other failure ends the loop and closes the window without a message.
                    Abort();
                }
        }

        /// <summary>
        /// Clearing the flag first keeps the loop from starting another pass; Close is marshalled
        /// to the UI thread because Abort is called from the loop's thread.
        /// </summary>
        private void Abort()
        {
            _loopRunning = false;

            Dispatcher.Invoke(Close);
        }
        #endregion PRIVATE

        #region EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // MainLoop runs asynchronously on a thread-pool thread so the UI thread stays
                // free; this catch only sees failures in starting it, not errors inside the loop.
                new Action(MainLoop).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                MsgBox.ShowDialog(ex.Message);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The volatile flag is read by the loop thread, so a pass already running finishes but
            // no new pass starts.
            _loopRunning = false;
        }

        #endregion EVENTS
    }
}
