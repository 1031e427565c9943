/*
 * A timed window where the customer types the back text and, for double-sided tags, the front
 * text. Forward writes both texts into the shared Tag, hides this window and shows TagPreview
 * modally. If the preview rolls back, this window reappears with its timer restarted; otherwise it
 * takes the preview's TimedOut and closes. A timeout here closes the window without writing the
 * texts.
 */
using System.Diagnostics;
using System.Windows;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using BelbeTra.VendingMachines.Tagging.UI.Properties;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for TagCustomization.xaml
    /// </summary>
    public partial class TagCustomization : TimedWindow
    {
        private const int CK_WaitForClose = 90;
        private const string CK_OnScreenKeyboard = "osk.exe";

        private readonly Tag _currentTag;

        /// <summary>
        /// The front box is shown only for double-sided tags.
        /// </summary>
        public TagCustomization(Tag currentTag)
            : base(CK_WaitForClose)
        {
            InitializeComponent();
            TimeoutFunction += ReturnToStart;
            _currentTag = currentTag;

            txtBack.Text = currentTag.TextToEngraveOnBack;
            txtFront.Text = currentTag.TextToEngraveOnFront;
            // The front box is collapsed for single-sided tags, but Forward still copies it, so
            // the tag keeps the front text it came with (empty when built by ToTag).
            lblFront.Visibility = txtFront.Visibility = currentTag.DoubleSided ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ReturnToStart()
        {
            Close();
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // This runs on every focus gain, so each time focus moves into a box another osk.exe
            // is started.
            if (Settings.Default.KeyboardEnable)
                Process.Start(CK_OnScreenKeyboard);
        }

        /// <summary>
        /// A rollback in the preview brings the customer back here with the texts kept.
        /// </summary>
        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            // The texts are stored before the preview opens so that it shows them. After a
            // rollback the boxes still hold them too.
            _currentTag.TextToEngraveOnBack = txtBack.Text;
            _currentTag.TextToEngraveOnFront = txtFront.Text;

            // The timer is stopped while this window is hidden so that it cannot time out behind
            // the preview.
            StopTimer();
            Hide();
            NextWindow = new TagPreview(_currentTag);
            NextWindow.ShowDialog();

            if (NextWindow.Rollback)
            {
                Show();
                StartTimer();
                return;
            }

            // The preview's TimedOut is passed on, so the caller can tell whether the customer
            // left during the preview.
            TimedOut = NextWindow.TimedOut;
            Close();
        }
    }
}
