/*
 * Sets up the WPF application process. A static constructor turns video off in the saved settings
 * on weak hardware and lowers bitmap scaling quality for six window types. The instance
 * constructor hooks startup, exit and the dispatcher and task exception sources, and startup adds
 * a third source in the AppDomain. At startup log4net is configured, old log files are removed, an
 * optional debug pause runs, and a second copy of the program ends unless settings allow it. Every
 * caught exception goes to the log through ProcessError. On exit the background sound, sync
 * manager and current machine are released before the process is forced to end.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using BelbeTra.VendingMachines.Tagging.Core;
using System.Diagnostics;
using log4net;
using System.Windows.Media;
using BelbeTra.VendingMachines.Tagging.UI.Core;


namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection so the static
        /// initializer needs no type literal.
        /// </summary>
        private static readonly ILog _logManager = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created once, when the class is first used, from a relative path held in settings. It is
        /// shared through BackgroundSound and stopped in CloseDevices.
        /// </summary>
        private static readonly SoundPlayer _player = new SoundPlayer(new Uri(UI.Properties.Settings.Default.BackgroundSound, UriKind.Relative));

        private const string CK_DesconnectionError = "Detectamos um erro fatal de comunicação com a gravadora.\r\nVerifique a conexão com a mesma e pressione OK.\r\nO software será reiniciado.";
        private const string CK_LogFolder = "logs";
        private const int CK_DaysToKeepLogs = 30;
        private const string CK_ErrorMultipleInstances = "Este aplicativo já está rodando em outra janela.\r\nSuas configurações não permitem rodar este aplicativo mais de uma vez.";

        /// <summary>
        /// Runs once before the class is first used. This matters because WPF rejects a second
        /// OverrideMetadata call for the same property and type.
        /// </summary>
        static App()
        {
            SetVideoEnable();
            RegisterOverrides();
        }

        public App()
        {
            try
            {
                this.GrabExceptions();
            }
            catch (Exception e)
            {
                ProcessError(e);
            }
        }
        private static void SetVideoEnable()
        {
            Win32Utils.SystemInfo mySystemInfo = new Win32Utils.SystemInfo(UI.Properties.Settings.Default.MinGHzClockForVideos, UI.Properties.Settings.Default.MinCoreQty, UI.Properties.Settings.Default.MinLogicalCoreQty, UI.Properties.Settings.Default.RejectedProcessorsNames, UI.Properties.Settings.Default.MinRAMMemoryGb);
            // Video is turned off only when the hardware check fails and the user has not set the
            // option; a failed check with UserChangedVideoEnable true leaves EnableVideo as it is.
            // Save keeps the change for later runs.
            if (!Win32Utils.isCPUVideoEnable(mySystemInfo) && !UI.Properties.Settings.Default.UserChangedVideoEnable)
            {
                UI.Properties.Settings.Default.EnableVideo = false;
                UI.Properties.Settings.Default.Save();
            }
        }

        private static void RegisterOverrides()
        {
            // Each listed type gets low-quality scaling, which favours speed over smoothness when
            // images are resized; types not listed keep the default.
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(MainWindow), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(Media), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(TagCustomization), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(TagPreview), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(TagPresentation), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
            RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(IdentifyProduct), new FrameworkPropertyMetadata(System.Windows.Media.BitmapScalingMode.LowQuality));
        }

        private void GrabExceptions()
        {
            // Dispatcher and task handlers are attached here, while the AppDomain handler is
            // attached later in App_Startup, after logging is configured.
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
            this.Exit += new ExitEventHandler(App_Exit);
            this.Startup += new StartupEventHandler(App_Startup);
        }

        private static void ProcessError(Exception exception)
        {
            _logManager.Error(exception.Message, exception);
        }

        /// <summary>
        /// Deletes the log files last written more than CK_DaysToKeepLogs days ago.
        /// </summary>
        private static void ClearLog()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CK_LogFolder);
            if (!Directory.Exists(folder))
                return;

            foreach (var file in Directory.GetFiles(folder))
            {
                // The cutoff is now minus CK_DaysToKeepLogs. With 30, a file last written 31 days
                // ago is deleted and one written 29 days ago is kept. Only files directly inside
                // the folder are checked.
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-CK_DaysToKeepLogs))
                    File.Delete(file);
            }
        }

        private void HandleException(Exception e)
        {
            ProcessError(e);
        }

        private void CloseDevices()
        {
            // The sound stops first, then the sync manager is destroyed, and the machine is
            // disposed only if one is set.
            _player.Stop();
            SyncManager.Destroy();

            if (MachineInfo.CurrentMachine != null)
            {
                MachineInfo.CurrentMachine.Dispose();
            }
        }
        internal static SoundPlayer BackgroundSound
        {
            get { return _player; }
        }

        private bool AnotherInstanceRunning()
        {
            var processes = new System.Collections.Generic.List<Process>(Process.GetProcesses());
            // The list includes this process itself, so a count of 1 means it runs alone and 2 or
            // more means another process shares its name.
            var sameNameProcesses = processes.FindAll(p => p.ProcessName == Process.GetCurrentProcess().ProcessName);
            if (sameNameProcesses.Count <= 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Logging is configured first so the later startup steps and the AppDomain handler
                // can write to the log.
                log4net.Config.XmlConfigurator.Configure();
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                ClearLog();

                // Each "-debug" argument pauses startup for 15 seconds (15 * 1000 ms) on the UI
                // thread before the single-instance check; two such arguments give 30 seconds.
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    if (e.Args[i] == "-debug")
                    {
                        System.Threading.Thread.Sleep(15 * 1000);
                    }
                }

                if (!UI.Properties.Settings.Default.AllowMultipleInstances && AnotherInstanceRunning())
                {
                    MessageBox.Show(CK_ErrorMultipleInstances, "Aplicativo já está rodando");
                    // Ends the process at once with code 0, without running the Exit event and so
                    // without CloseDevices.
                    Environment.Exit(0);
                }
            }
            catch (Exception exp)
            {
                ProcessError(exp);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // This handler can only log. Unlike the dispatcher and task events, this event has
                // no way to mark the exception handled.
                this.HandleException((Exception)e.ExceptionObject);
            }
            catch (Exception exp)
            {
                ProcessError(exp);
            }
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                this.HandleException(e.Exception);
                // Marking the exception observed stops the runtime from escalating it when the
                // faulted task is collected.
                e.SetObserved();
            }
            catch (Exception exp)
            {
                ProcessError(exp);
            }
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                this.HandleException(e.Exception);
                // Setting Handled to true lets the dispatcher keep running instead of ending the
                // application.
                e.Handled = true;
            }
            catch (Exception exp)
            {
                ProcessError(exp);
            }
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                CloseDevices();
            }
            catch (Exception exp)
            {
                ProcessError(exp);
            }
            // Forces the process to end with code 0 after cleanup, whatever exit code the
            // application had and even when cleanup threw.
            Environment.Exit(0);
        }

    }
}
