/*
 * Shows the front and back of a tag before engraving and decides whether the customer may
 * continue. On load it copies the Core Tag's size, model, text and fonts onto two tag controls and
 * shows at most one alert, since the three alert conditions exclude each other. Going forward
 * stops the timer, hides this window, runs Engraving as a modal dialog and then takes over its
 * TimedOut result. Going back sets Rollback, and a timeout simply closes. Window resizes recompute
 * the tag size from the new window size.
 */
using log4net;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for TagPreview.xaml
    /// </summary>
    public partial class TagPreview : TimedWindow
    {
        private static readonly ILog _logManager = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int CK_WaitForClose = 90;
        /// <summary>
        /// Width and height ratios handed to TagControl.DefineSizeForTag both on load and on
        /// resize, so the two sizings stay consistent.
        /// </summary>
        private const double TAG_SIZE_RATIO_FOR_WIDTH = 0.44;
        private const double TAG_SIZE_RATIO_FOR_HEIGHT = 0.548;

        public Tagging.Core.Tag CurrentTag { get; private set; }

        public TagPreview(Tagging.Core.Tag currentTag)
            : base(CK_WaitForClose)
        {
            InitializeComponent();
            CurrentTag = currentTag;
            TimeoutFunction += new System.Action(ReturnToStart);
        }

        private void ReturnToStart()
        {
            Close();
        }

        private void Print()
        {
            Hide();
            // Engraving runs modally; its TimedOut value is copied before closing so this window
            // reports a timeout that happened during engraving.
            NextWindow = new Engraving(CurrentTag);
            NextWindow.ShowDialog();
            TimedOut = NextWindow.TimedOut;
            Close();
        }

        private void CustomizeTag()
        {
            // Dark tags get light gray text, others black.
            Brush textColor = CurrentTag.DarkColor ? Brushes.LightGray : Brushes.Black;
            Size tagSize = TagControl.DefineSizeForTag(CurrentTag.PhysicalSize, TAG_SIZE_RATIO_FOR_WIDTH, TAG_SIZE_RATIO_FOR_HEIGHT);
            
            tagButtonFront.EmphasizeTitle = tagButtonBack.EmphasizeTitle = CurrentTag.PrintInfo.EmphasizeTitle;
            tagButtonFront.TagSize = tagButtonBack.TagSize = tagSize;
            tagButtonFront.PrintAreaSize = tagButtonBack.PrintAreaSize = CurrentTag.PrintArea;
            tagButtonFront.PhysicalSize = tagButtonBack.PhysicalSize = CurrentTag.PhysicalSize;
            tagButtonFront.Model = tagButtonBack.Model = CurrentTag.Model;
            tagButtonFront.DoubleSided = tagButtonBack.DoubleSided = CurrentTag.DoubleSided;
            tagButtonFront.FontSize = tagButtonBack.FontSize = 100f;
            tagButtonBack.Text = CurrentTag.TextToEngraveOnBack;
            tagButtonBack.FontFamily = CurrentTag.FontToEngraveOnBack;
            tagButtonFront.Text = CurrentTag.TextToEngraveOnFront;
            tagButtonFront.FontFamily = CurrentTag.FontToEngraveOnFront;
            tagButtonFront.TextColor = tagButtonBack.TextColor = textColor;
            // Only the front shows the print area, and only for double-sided tags; ResizeToFitTag
            // runs last so it sees every property set above.
            tagButtonFront.ShowPrintArea = CurrentTag.DoubleSided;
            tagButtonBack.ResizeToFitTag();
            tagButtonFront.ResizeToFitTag();
        }

        private void ShowAlerts()
        {
            // Example: a non-empty, customized but incomplete tag shows only alertIncomplete; an
            // empty tag shows only alertEmpty and disables forward.
            alertEmpty.Visibility = CurrentTag.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
            alertCustom.Visibility = (!CurrentTag.IsTextCustomized && !CurrentTag.IsEmpty) ? Visibility.Visible : Visibility.Collapsed;
            alertIncomplete.Visibility = (CurrentTag.IsIncomplete && CurrentTag.IsTextCustomized && !CurrentTag.IsEmpty) ? Visibility.Visible : Visibility.Collapsed;

            btnForward.IsEnabled = !CurrentTag.IsEmpty;
        }

        private void Forward()
        {
            // Halts this window's countdown before the modal engraving step.
            this.StopTimer();
            Print();
        }

        #region Event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CustomizeTag();
            ShowAlerts();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Rollback = true;
            Close();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            Forward();
        }

        #endregion

        private void TagPreviewWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts like btnForward, so it does nothing while Forward is disabled.
            if (e.Key == Key.Return && btnForward.IsEnabled)
            {
                Forward();
            }
        }

        private void TagPreviewWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // IsLoaded keeps this from running before Window_Loaded has configured the controls;
            // e.NewSize is passed so sizing follows the new window size.
            if ((CurrentTag != null) && this.IsLoaded)
            {
                Size tagSize = TagControl.DefineSizeForTag(CurrentTag.PhysicalSize, TAG_SIZE_RATIO_FOR_WIDTH, TAG_SIZE_RATIO_FOR_HEIGHT, e.NewSize);
                tagButtonFront.TagSize = tagButtonBack.TagSize = tagSize;
                tagButtonFront.ResizeToFitTag();
                tagButtonBack.ResizeToFitTag();
            }
        }
    }
}
