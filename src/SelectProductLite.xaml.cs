/*
 * A timed window that lists the catalogue products and preselects the last one chosen. The caller
 * reads the two properties once the window closes. The Back button and a timeout both set
 * BackRequested. Forward stores the selected product's code in CurrentProduct.
 */
using System.Windows;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using BelbeTra.VendingMachines.Tagging.Objects;
using BelbeTra.VendingMachines.Tagging.UI.Controls;

namespace BelbeTra.VendingMachines.Tagging.UI
{
    /// <summary>
    /// Interaction logic for SelectProductLite.xaml
    /// </summary>
    public partial class SelectProductLite : TimedWindow
    {
        private const int CK_WaitForClose = 60;

        /// <summary>
        /// Code of the chosen product; null when none was chosen.
        /// </summary>
        public string CurrentProduct { get; private set; }

        public bool BackRequested { get; private set; }

        public SelectProductLite(string lastProduct)
            : base(CK_WaitForClose)
        {
            InitializeComponent();
            TimeoutFunction += ReturnToStart;

            var products = BDHelper.GetProducts();
            lstProducts.ItemsSource = products;
            // Find gives null when lastProduct is null or not in the catalogue, which leaves
            // nothing selected.
            lstProducts.SelectedItem = products.Find(p => p.Code == lastProduct);
        }

        private void ReturnToStart()
        {
            BackRequested = true;
            Close();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            ReturnToStart();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, CurrentProduct stays null and BackRequested stays false, so
            // the caller sees neither a choice nor a request to go back.
            CurrentProduct = (lstProducts.SelectedItem as Product)?.Code;
            Close();
        }
    }
}
