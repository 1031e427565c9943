/*
 * The constructor sets a red and white look, size 24 text and a fixed padding and margin, so
 * values set later, as in XAML, override them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    /// <summary>
    /// The kiosk's red button; ButtonClicked is raised on each click.
    /// </summary>
    public class RedButton : Button
    {
        public event RoutedEventHandler ButtonClicked;

        public RedButton()
        {
            Background = Brushes.Red;
            Foreground = Brushes.White;
            FontSize = 24;
            Padding = new Thickness(30, 10, 30, 10);
            Margin = new Thickness(10);
        }

        protected override void OnClick()
        {
            // Click handlers and any command run first; ButtonClicked follows, with plain
            // RoutedEventArgs that name no routed event.
            base.OnClick();
            ButtonClicked?.Invoke(this, new RoutedEventArgs());
        }
    }
}
