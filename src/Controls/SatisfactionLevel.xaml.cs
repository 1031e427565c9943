/*
 * A five-star rating control. Clicking a star reads that star's Tag as a level, lights every star
 * up to that level and then raises Rated with the level. On load, all stars are drawn off. Each
 * time the stars are redrawn, the label visibility and the bottom row height are set from
 * ShowLabels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    /// <summary>
    /// Interaction logic for SatisfactionLevel.xaml
    /// </summary>
    public partial class SatisfactionLevel : UserControl
    {		
		public SatisfactionLevel()
        {
            InitializeComponent();

            // The image paths are overwritten here with the built-in pack URIs, and the bitmaps
            // are created from them right away, so later assignments to StarOnImage or
            // StarOffImage do not change the images shown.
            this.StarOffImage = CK_StarOff;
            this.StarOnImage = CK_StarOn;

            _starOff = new BitmapImage(new Uri(this.StarOffImage));
            _starOn = new BitmapImage(new Uri(this.StarOnImage));
        }

        public string StarOnImage { get; set; }
        public string StarOffImage { get; set; }

        private BitmapImage _starOff, _starOn;
        private bool _showLabels = true;
        public bool ShowLabels
        {
            get { return _showLabels; }
            set { _showLabels = value; }
        }

        private const string CK_StarOn = "pack://application:,,,/Resources/Star.png";
        private const string CK_StarOff = "pack://application:,,,/Resources/Star_Off.png";

        public delegate void SatisfactionRate(int level);
        public event SatisfactionRate Rated;

        private void RaiseRated(int level)
        {
            // The stars are redrawn before subscribers hear of the new level.
            this.UpdateStars(level);

            if (Rated != null)
                Rated(level);
        }

        /// <summary>
        /// Star n is on when the level is greater than n-1. For example, level 3 lights star1 to
        /// star3 and leaves star4 and star5 off, while level 0 turns every star off.
        /// </summary>
        private void UpdateStars(int level)
        {
            this.star1.Source = (level > 0 ? _starOn : _starOff);
            this.star2.Source = (level > 1 ? _starOn : _starOff);
            this.star3.Source = (level > 2 ? _starOn : _starOff);
            this.star4.Source = (level > 3 ? _starOn : _starOff);
            this.star5.Source = (level > 4 ? _starOn : _starOff);

            this.txtLessSatisfied.Visibility = (this.ShowLabels ? Visibility.Visible : Visibility.Collapsed);
            this.txtMostSatisfied.Visibility = (this.ShowLabels ? Visibility.Visible : Visibility.Collapsed);

            // With labels hidden, the bottom row shrinks to zero height; otherwise it takes 3.5
            // star units of the grid's remaining space.
            this.bottomRowDefinition.Height = new GridLength(this.ShowLabels ? 3.5 : 0, GridUnitType.Star);
            
        }

        private void star_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each star image's Tag must be a string holding an integer, or the cast or int.Parse
            // throws.
            RaiseRated(int.Parse((string)((Image)sender).Tag));    
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateStars(0);
        }
    }
}
