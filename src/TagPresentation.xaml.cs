/*
 * Shows front and back previews of a product's tag for a given card and product code, inside a
 * window that closes itself on timeout. When the window loads, it looks up the product, turns it
 * into a tag carrying the card code, and sizes both previews the same way; window resizes repeat
 * the sizing. Going forward, by button or Enter, stops the timer and opens TagCustomization
 * modally. It then passes on that dialog's TimedOut and closes. Going back sets Rollback and
 * closes. Closing disposes the tag.
 */
using log4net;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Objects;
using BelbeTra.VendingMachines.Tagging.UI.Controls;
using BelbeTra.VendingMachines.Tagging.UI.Core;
using BelbeTra.VendingMachines.Tagging.UI.Extensions;
using System;
using System.Windows;
using System.Windows.Input;

using ProductTag = BelbeTra.VendingMachines.Tagging.Core.Tag;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for TagPresentation.xaml
    /// </summary>
    public partial class TagPresentation : TimedWindow
    {
        private static readonly ILog _logManager = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ProductTag _currentTag = null;

        private const string CK_NonDoubleSidedObs = "Sua tag só permite a gravação no verso da placa.";
        private const string CK_DoubleSidedObs = "Sua tag permite a gravação da frente e do verso da placa.";
        private const string CK_ProductNotFoundError = "Error loading product code {0} presentation...";
        private const string CK_ProductNotFoundMessage = "Produto não encontrado!";
        /// <summary>
        /// Timeout value handed to the TimedWindow base constructor.
        /// </summary>
        private const int CK_WaitForClose = 60;
        /// <summary>
        /// Ratios passed to TagControl.DefineSizeForTag: 0.41 for width and 9/16 = 0.5625 for
        /// height.
        /// </summary>
        private const double TAG_SIZE_RATIO_FOR_HEIGHT = 9.0 / 16.0;
        private const double TAG_SIZE_RATIO_FOR_WIDTH = 0.41;

        private string CardCode { get; set; }
        private string ProductCode { get; set; }

        public TagPresentation(string cardCode, string productCode)
            : base(CK_WaitForClose)
        {
            InitializeComponent();
            this.TimeoutFunction += ReturnToStart;
            this.ProductCode = productCode;
            this.CardCode = cardCode;

            // The back button exists only on machines that have a front image.
            btnBack.Visibility = Core.MachineInfo.CurrentMachine.Type != Tagging.Core.MachineType.NO_FRONT_IMAGE ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Timeout handler: it only closes the window and leaves TimedOut as the base class sets
        /// it.
        /// </summary>
        private void ReturnToStart()
        {
            this.Close();
        }

        private void PresentTag()
        {
            var product = BDHelper.GetProductByCode(ProductCode);
            // A missing product is logged with its code, then thrown with a user-facing message;
            // the tag field stays null.
            if (product == null)
            {
                _logManager.ErrorFormat(CK_ProductNotFoundError, ProductCode);
                throw new Exception(CK_ProductNotFoundMessage);
            }

            this._currentTag = product.ToTag();
            _currentTag.CardCode = CardCode;

            // The note text follows the tag's DoubleSided flag.
            if (!_currentTag.DoubleSided)
                tbObs.Text = CK_NonDoubleSidedObs;
            else
                tbObs.Text = CK_DoubleSidedObs;

            var size = TagControl.DefineSizeForTag(
                _currentTag.PhysicalSize,
                TAG_SIZE_RATIO_FOR_WIDTH,
                TAG_SIZE_RATIO_FOR_HEIGHT
            );

            // Front and back controls get identical size, model, print area and physical size,
            // then each fits itself to the tag.
            presentationTag.TagSize = presentationTagBack.TagSize = size;
            presentationTag.Model = presentationTagBack.Model = _currentTag.Model;
            presentationTag.PrintAreaSize = presentationTagBack.PrintAreaSize = _currentTag.PrintArea;
            presentationTag.PhysicalSize = presentationTagBack.PhysicalSize = _currentTag.PhysicalSize;

            presentationTag.ResizeToFitTag();
            presentationTagBack.ResizeToFitTag();
        }

        private void CustomizeTag()
        {
            this.Hide();

            // Copying the child's TimedOut lets whoever opened this window see a timeout from
            // further down the flow.
            NextWindow = new TagCustomization(_currentTag);
            NextWindow.ShowDialog();
            TimedOut = NextWindow.TimedOut;
            this.Close();
        }

        private void Forward()
        {
            // The timer is stopped first so this window's timeout cannot fire while the
            // customization dialog is open.
            StopTimer();
            CustomizeTag();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            this.Forward();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Rollback is set before Close so the caller can tell a back step from a finished
            // flow.
            this.Rollback = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer starts only after the tag is presented. If PresentTag throws, StartTimer
            // is never reached.
            PresentTag();
            StartTimer();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The null check covers a PresentTag that threw before the tag was assigned.
            if (_currentTag != null)
                _currentTag.Dispose();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeChanged can fire before Loaded, when no tag exists yet. The new window size is
            // passed so the previews scale to it.
            if (_currentTag != null && IsLoaded)
            {
                var size = TagControl.DefineSizeForTag(
                    _currentTag.PhysicalSize,
                    TAG_SIZE_RATIO_FOR_WIDTH,
                    TAG_SIZE_RATIO_FOR_HEIGHT,
                    e.NewSize
                );

                presentationTag.TagSize = presentationTagBack.TagSize = size;
                presentationTag.ResizeToFitTag();
                presentationTagBack.ResizeToFitTag();
            }
        }

        private void TimedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like the forward button.
            if (e.Key == Key.Return)
            {
                Forward();
            }
        }
    }
}
