namespace BelbeTra.VendingMachines.Tagging.UI
{
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using System;
    using System.Windows;
    using BelbeTra.VendingMachines.Tagging.UI.Controls;
    using BelbeTra.VendingMachines.Tagging.Core;

    /// <summary>
    /// Interação lógica para GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : BaseWindow
    {
        /// <summary>
        /// Title shared by every help dialog below.
        /// </summary>
        const string CK_Sobre = "Sobre";

        /// <summary>
        /// Informa se alguma configuração foi alterada
        /// </summary>
        public bool SettingsChanged { get; set; }

        public GeneralSettings()
        {
            this.InitializeComponent();
            // Controls are filled before handlers are attached, so loading the stored values does
            // not raise Checked or ValueChanged, which would save every setting and set
            // SettingsChanged on open.
            this.LoadCurrentSettings();
            this.AttachEvents();
            // Closing this window must not end the program; it is opened from another window,
            // centred on its owner, and control returns there.
            this.ShutdownOnClose = false;
        }


        /// <summary>
        /// Chama o método Save e Reload, para salvar e recarregar as configurações
        /// </summary>
        private void SaveSettings()
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.Save();
            // Reload after Save keeps the in-memory values in step with what was just written.
            // Every toggle and every slider step saves at once, so a slider drag writes once per
            // snapped tick, not once on release.
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.Reload();
            // Set on any save, even when a value is toggled back to where it started, so the
            // caller only learns that something may have changed.
            this.SettingsChanged = true;
        }

        /// <summary>
        /// Seta os valores atuais nos controles da tela
        /// </summary>
        private void LoadCurrentSettings()
        {
            soundEnabled.IsChecked = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableSound;
            keyboardEnable.IsChecked = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.KeyboardEnable;
            videoEnabled.IsChecked = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableVideo;
            // Quality, pressure and thickness are stored as doubles; the sliders snap to whole
            // ticks from 1 to 10, so values saved from here are always whole numbers in that
            // range. A stored value outside 1 to 10 is clamped by the slider on load, and since
            // handlers are not attached yet, the clamped value is not saved.
            engravingQuality.Value = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.BezierPointsPerCurve;
            engravingPressure.Value = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EngravingPressure;
            engravingThickness.Value = BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EngravingThickness;
        }

        /// <summary>
        /// Registra os eventos dos controles da tela
        /// </summary>
        private void AttachEvents()
        {
            soundEnabled.Checked += soundEnabled_Checked;
            soundEnabled.Unchecked += soundEnabled_Unchecked;
            keyboardEnable.Checked += keyboardEnable_Checked;
            keyboardEnable.Unchecked += keyboardEnable_Unchecked;
            videoEnabled.Checked += videoEnabled_Checked;
            videoEnabled.Unchecked += videoEnabled_Unchecked;

            engravingPressure.ValueChanged += engravingPressure_ValueChanged;
            engravingQuality.ValueChanged += engravingQuality_ValueChanged;
            engravingThickness.ValueChanged += engravingThickness_ValueChanged;
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoMusic_Click(object sender, RoutedEventArgs e)
        {
            string message = "Esta configuração liga ou desliga a música que é reproduzida pelo programa antes e durante a gravação das placas.\r\nConfiguração padrão: Desligada";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            // The returned task is not awaited, so the handler returns at once and the dialog
            // stays open until OK is pressed. This requires BaseWindow to derive from MetroWindow.
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoKeyboard_Click(object sender, RoutedEventArgs e)
        {
            string message = "Esta configuração liga ou desliga o teclado virtual na tela de customização da tag.\r\nConfiguração padrão: Desligado";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoVideo_Click(object sender, RoutedEventArgs e)
        {
            // Minimum specs come from application settings, so the threshold can change without
            // rebuilding. The hardware is queried each time help is opened, not cached.
            var minSpecs = new Win32Utils.SystemInfo(BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.MinGHzClockForVideos, BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.MinCoreQty, BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.MinLogicalCoreQty, BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.RejectedProcessorsNames, BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.MinRAMMemoryGb);
            var systemInfo = Win32Utils.GetSystemInfo();
            // This only shapes the help text; the toggle stays enabled and staff can switch
            // animations on regardless of the result.
            var canEnableVideo = Win32Utils.isCPUVideoEnable(minSpecs, systemInfo);
            var deviceSpecs = $"Configurações do sistema:\r\nProcessador: {systemInfo.ProcessorFamily} - {systemInfo.ProcessorName}\r\nCores: {systemInfo.CoreQty}\r\nProcessadores Lógicos: {systemInfo.LogicalCoreQty}\r\nMemória: {systemInfo.Memory:0.0} GB";
            // The default shown depends on this machine: "Ligadas" only when the CPU check passes,
            // otherwise "Desligadas".
            string message = $"Esta configuração liga ou desliga as animações (vídeos) durante a utilização do programa.\r\nConfiguração padrão: {(canEnableVideo ? "Ligadas" : "Desligadas")}.\r\n\r\n{deviceSpecs}";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoQuality_Click(object sender, RoutedEventArgs e)
        {
            string message = "Esta configuração determina a qualidade das curvas feitas pela máquina. Quanto maior a qualidade, maior o tempo de gravação.\r\nConfiguração padrão: 4";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoPressure_Click(object sender, RoutedEventArgs e)
        {
            string message = "Esta configuração determina a pressão da mola da ponta de gravação da máquina. Quanto maior a pressão, mais fundo será o risco no objeto gravado.\r\nConfiguração padrão: 6";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        /// <summary>
        /// Ação ao clicar no botão com a interrogação que apresenta informações adicionais
        /// para o usuário.
        /// </summary>
        private void infoThickness_Click(object sender, RoutedEventArgs e)
        {
            string message = "Esta configuração determina quantas vezes a máquina grava o texto. Quanto maior o valor, mais largo será o risco no objeto gravado.\r\nConfiguração padrão: 2";
            MessageDialogStyle style = MessageDialogStyle.Affirmative;
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "OK"
            };
            DialogManager.ShowMessageAsync(this, CK_Sobre, message, style, settings);
        }

        private void soundEnabled_Checked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableSound = true;
            this.SaveSettings();
        }

        private void soundEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableSound = false;
            this.SaveSettings();
        }

        private void keyboardEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.KeyboardEnable = false;
            this.SaveSettings();
        }

        private void keyboardEnable_Checked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.KeyboardEnable = true;
            this.SaveSettings();
        }

        private void videoEnabled_Checked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableVideo = true;
            // Marks the video choice as set by staff, in both directions, so other code can tell a
            // deliberate choice from the hardware-based default.
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.UserChangedVideoEnable = true;
            this.SaveSettings();
        }

        private void videoEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EnableVideo = false;
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.UserChangedVideoEnable = true;
            this.SaveSettings();
        }

        /// <summary>
        /// Trata o evento de mudança de valor do slider Engraving Quality
        /// </summary>
        private void engravingQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider "quality" is stored as Bezier points per curve; per the help text, higher
            // values mean smoother curves and longer engraving.
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.BezierPointsPerCurve = e.NewValue;
            this.SaveSettings();
        }

        /// <summary>
        /// Trata o evento de mudança de valor do slider Engraving Pressure
        /// </summary>
        private void engravingPressure_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EngravingPressure = e.NewValue;
            this.SaveSettings();
        }

        /// <summary>
        /// Trata o evento de mudança de valor do slider Engraving Thickness
        /// </summary>
        private void engravingThickness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Per the help text, thickness is the number of engraving passes; a value of 2
            // engraves the text twice.
            BelbeTra.VendingMachines.Tagging.UI.Properties.Settings.Default.EngravingThickness = e.NewValue;
            this.SaveSettings();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // No save is needed on close, since every change was already saved when it was made.
            this.Close();
        }
    }
}
