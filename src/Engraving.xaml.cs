using System;
using System.Threading.Tasks;
using System.Windows;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.UI.Controls;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for Engraving.xaml. It has no timeout of its own: the instructions and the
    /// satisfaction screens it opens have theirs, and any of them timing out ends the chain.
    /// </summary>
    public partial class Engraving : TimedWindow
    {
        private readonly Tag _currentTag;

        public Engraving(Tag currentTag)
        {
            InitializeComponent();
            _currentTag = currentTag;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await EngraveAndFinish();
            }
            finally
            {
                Close();
            }
        }

        private async Task EngraveAndFinish()
        {
            bool kiosk = CurrentMachine.Type == MachineType.Kiosk;
            bool hasFront = _currentTag.DoubleSided && !string.IsNullOrWhiteSpace(_currentTag.TextToEngraveOnFront);
            bool hasBack = !string.IsNullOrWhiteSpace(_currentTag.TextToEngraveOnBack);

            if (!ShowNext(new Media(_currentTag, kiosk ? Media.Behavior.Kiosk_PutTag : Media.Behavior.Lite_PutTag)))
                return;

            if (hasFront)
                await Engrave(false);

            // Only the kiosk turns the tag by itself.
            if (!kiosk && hasFront && hasBack && !ShowNext(new Media(_currentTag, Media.Behavior.Lite_TurnTagToBack)))
                return;

            if (hasBack)
                await Engrave(true);

            if (!ShowNext(new Media(_currentTag, kiosk ? Media.Behavior.Kiosk_RemoveTag : Media.Behavior.Lite_RemoveTag)))
                return;

            ShowNext(new Finished { CardId = Guid.TryParse(_currentTag.CardCode, out var cardId) ? cardId : Guid.Empty });
        }

        private Task Engrave(bool back)
        {
            return Task.Run(() => CurrentMachine.TagPrinter.Engrave(_currentTag, back));
        }

        /// <summary>
        /// Shows the window; false when it timed out.
        /// </summary>
        private bool ShowNext(TimedWindow window)
        {
            NextWindow = window;
            window.ShowDialog();
            TimedOut = window.TimedOut;
            return !TimedOut;
        }
    }
}
