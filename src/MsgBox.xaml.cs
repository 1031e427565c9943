/*
 * Shows text in a custom window, either as a notice without buttons or as a yes/no dialog whose
 * choice is read from Result after it closes. A static Current property points at the most
 * recently loaded box, so CloseCurrent can close it from anywhere. Loading a buttonless box while
 * another is current closes the earlier one first.
 */
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using System.Windows;
using System.Windows.Media;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for MsgBox.xaml
    /// </summary>
    public partial class MsgBox : BaseWindow
    {
        public MessageBoxResult Result { get; private set; }

        static MsgBox Current { get; set; }

        public MsgBox(string text) : this(text, false) { }

        static MsgBox()
        {
            Current = null;
        }

        public MsgBox(string text, bool showButton)
        {
            InitializeComponent();

            lblText.Text = text;
            // Result starts as None and stays None if the window closes without a button click.
            Result = MessageBoxResult.None;
            Loaded += new RoutedEventHandler(MsgBox_Loaded);
            // Click handlers are attached only when buttons are shown, so a buttonless box never
            // sets Result to Yes or No.
            if (!showButton)
            {
                spBtn.Visibility = Visibility.Hidden;
            } 
            else
            {
                spBtn.Visibility = Visibility.Visible;
                btnYes.ButtonClicked += new RoutedEventHandler(btn_Click);
                btnNo.ButtonClicked += new RoutedEventHandler(btn_Click);
            }
        }

        public MsgBox(string text, bool showButton, string yesButtonText, string noButtonText) : this(text, showButton)
        {
            btnYes.Content = yesButtonText;
            btnNo.Content = noButtonText;
        }


        /// <summary>
        /// Width and height come from laying out the text in the label's font family, style,
        /// weight, stretch and size, using the current UI culture and left-to-right flow.
        /// </summary>
        private Size MeasureString(string text)
        {
            var formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(lblText.FontFamily, lblText.FontStyle, lblText.FontWeight, lblText.FontStretch),
                lblText.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }


        private void SetResult(RedButton button)
        {
            // Any sender other than btnYes counts as No.
            Result = button == btnYes ? MessageBoxResult.Yes : MessageBoxResult.No;
            this.Close();
        }

        public static MessageBoxResult ShowDialog(string text)
        {
            // Buttons are always shown here. ShowDialog blocks until the window closes, so Result
            // holds the clicked choice, or None for any other close.
            var msg = new MsgBox(text, true);
            msg.ShowDialog();

            return msg.Result;
        }

        public static void CloseCurrent()
        {
            if (Current != null)
            {
                Current.Close();
            }
        }

        public void ChangeMessage(string newMessage)
        {
            lblText.Text = newMessage;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            SetResult((RedButton)sender);
        }

        private void MsgBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a buttonless box closes the previous Current before replacing it. A box with
            // buttons becomes Current without closing the earlier one.
            if (Current != null && spBtn.Visibility == Visibility.Hidden)
            {
                CloseCurrent();
                Current = this;
            }

            Current = (MsgBox)sender;
        }
    }
}
