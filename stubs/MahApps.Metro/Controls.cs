// Stand-in for the MahApps.Metro controls that the screens use (the package is not served here): a
// plain Window as MetroWindow, a toggle button that shows its on/off label, and message dialogs as
// small owned windows.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class ToggleSwitch : ToggleButton
    {
        public string OnLabel { get; set; }
        public string OffLabel { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ShowLabel();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            ShowLabel();
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            ShowLabel();
            base.OnUnchecked(e);
        }

        private void ShowLabel()
        {
            Content = IsChecked == true ? OnLabel : OffLabel;
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative
    }

    public enum MessageDialogResult
    {
        Affirmative
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
    }

    public static class DialogManager
    {
        /// <summary>
        /// Shows the message in a window owned by the given one; the task completes when it closes.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message,
            MessageDialogStyle style, MetroDialogSettings settings)
        {
            var closed = new TaskCompletionSource<MessageDialogResult>();
            var button = new Button { Content = settings.AffirmativeButtonText, IsDefault = true, Padding = new Thickness(20, 5, 20, 5), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 500, Margin = new Thickness(0, 0, 0, 20) });
            panel.Children.Add(button);
            var dialog = new Window { Owner = window, Title = title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            button.Click += (sender, e) => dialog.Close();
            dialog.Closed += (sender, e) => closed.TrySetResult(MessageDialogResult.Affirmative);
            dialog.Show();
            return closed.Task;
        }
    }
}
