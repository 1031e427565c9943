/*
 * Shows a tag as a 3D model with a text print area and flips it between front and back using two
 * storyboards. Both constructors attach the flip events to handlers that begin those storyboards,
 * and route each storyboard's Completed to TurnCompleted. ResizeToFitTag scales the physical print
 * area onto the on-screen tag size to give VisualPrintAreaSize. The Text setter uses that size to
 * choose font sizes through TextUtils and caches the last measurement so repeated identical
 * assignments skip it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using BelbeTra.VendingMachines.Tagging.Core;


namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    /// <summary>
    /// Interaction logic for TagControl.xaml
    /// </summary>
    public partial class TagControl : UserControl
    {
        /// <summary>
        /// printAreaSize and physicalSize must be in the same unit, since only their ratio is used.
        /// When screenTagSize is given, it replaces the tag size before the print area is sized.
        /// </summary>
        public TagControl(Size printAreaSize, Size physicalSize, Size? screenTagSize = null)
        {
            this.InitializeComponent();

            this.TurnToBack += new EventHandler(TagControl_TurnToBack);
            this.TurnToFront += new EventHandler(TagControl_TurnToFront);
            (this.myPort.FindResource("sbTurnToBack") as Storyboard).Completed += new EventHandler(TagControl_TurnCompleted);
            (this.myPort.FindResource("sbTurnToFront") as Storyboard).Completed += new EventHandler(TagControl_TurnCompleted);

            this.PrintAreaSize = printAreaSize;

            this.PhysicalSize = physicalSize;

            if (screenTagSize != null)
            {
                this.tagSize.Width = screenTagSize.Value.Width;
                this.tagSize.Height = screenTagSize.Value.Height;
            }

            ResizeToFitTag();
        }

        /// <summary>
        /// PrintAreaSize and PhysicalSize stay at 0x0 here, so they should be set before the
        /// control loads, because UserControl_Loaded resizes with them.
        /// </summary>
        public TagControl()
        {
            this.InitializeComponent();

            this.TurnToBack += new EventHandler(TagControl_TurnToBack);
            this.TurnToFront += new EventHandler(TagControl_TurnToFront);
            (this.myPort.FindResource("sbTurnToBack") as Storyboard).Completed += new EventHandler(TagControl_TurnCompleted);
            (this.myPort.FindResource("sbTurnToFront") as Storyboard).Completed += new EventHandler(TagControl_TurnCompleted);

        }

        public void ResizeToFitTag()
        {
            ResizeToFitTag(this.PrintAreaSize, this.PhysicalSize);


        }

        /// <summary>
        /// Example: a physical tag of 100x50 with a print area of 80x40 and an on-screen tag of
        /// 200x100 gives scales of 0.8 and 0.8 and a visual print area of 160x80. The camera width
        /// becomes 100 / 1000 = 0.1.
        /// </summary>
        public void ResizeToFitTag(Size printAreaSize, Size physicalTagSize)
        {
            double maxPhysicalSize = Math.Max(physicalTagSize.Width, physicalTagSize.Height);
            this.camera1.Width = maxPhysicalSize / 1000;

            double scaleForWidth = printAreaSize.Width / physicalTagSize.Width;
            double scaleForHeight = printAreaSize.Height / physicalTagSize.Height;

            this.VisualPrintAreaSize = new Size(
                scaleForWidth * this.tagSize.Width,
                scaleForHeight * this.tagSize.Height);

        }

        /// <summary>
        /// The smaller of the two scales keeps the aspect ratio while fitting both limits. Example:
        /// physical 100x50, both ratios 0.5, screen 1920x1080 gives limits of 960x540 and scales of
        /// 9.6 and 10.8; 9.6 is used, giving 960x480. Without screenSize, the primary screen is
        /// used.
        /// </summary>
        public static Size DefineSizeForTag(Size physicalSize, double ratioForWidth, double ratioForHeight, Size? screenSize = null)
        {

            double width = 0;
            double height = 0;
            
            if (screenSize == null)
            {
                screenSize = new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            }

            double maxAvailableWidth = screenSize.Value.Width * ratioForWidth;
            double maxAvailableHeight = screenSize.Value.Height * ratioForHeight;

            double scaleForWidth = maxAvailableWidth / physicalSize.Width;
            double scaleForHeight = maxAvailableHeight / physicalSize.Height;

            double scaleToUse = (scaleForWidth < scaleForHeight ? scaleForWidth : scaleForHeight);

            width = physicalSize.Width * scaleToUse;
            height = physicalSize.Height * scaleToUse;

            return new Size(width, height);
        }


      

        #region Public
        public FontFamily FontFamily
        {
            get { return this.textOnTagTitle.FontFamily; }
            set
            {
                this.textOnTagBody.FontFamily = this.textOnTagTitle.FontFamily = value;
            }
        }

        /// <summary>
        /// A non-empty Text assignment overwrites both font sizes with the measured ones, so a
        /// value set here lasts only until the next such assignment.
        /// </summary>
        public double FontSize
        {
            get { return this.textOnTagTitle.FontSize; }
            set
            {
                this.textOnTagTitle.FontSize = value;
                this.textOnTagBody.FontSize = value;
            }
        }

        public Brush TextColor
        {
            get { return this.textOnTagTitle.Foreground; }
            set
            {
                this.textOnTagTitle.Foreground =
                this.textOnTagBody.Foreground = value;

            }
        }


        public string Text
        {
            get
            {
                // Trailing line breaks are removed from the title only. The body's Text is
                // appended whether or not the body is visible.
                return this.textOnTagTitle.Text.TrimEnd('\n', '\r') +
                    Environment.NewLine +
                    this.textOnTagBody.Text;
            }
            set
            {
                // Only spaces are trimmed, so tabs and line breaks at either end remain and still
                // affect the trailing-empty-line check below. A null value throws here.
                value = value.Trim(' ');

                // An empty string skips measurement and keeps the current font sizes.
                if (value != string.Empty)
                {
                    // The cached measurement belongs to this TagControl and is reused only for the
                    // same text, print area and font.
                    if (value != _textEvaluatedOnLastMeasurement ||
                        this.VisualPrintAreaSize != _sizeEvaluatedOnLastMeasurement ||
                        this.FontFamily != _fontEvaluatedOnLastMeasurement)
                    {
                        // The out values are the title font size and the body's size ratio. The
                        // cache key is text, visual print area and font family only, so changing
                        // EmphasizeTitle alone does not remeasure.
                        TextUtils.GetRatesForText(
                           value,
                           this.FontFamily,
                           this.VisualPrintAreaSize.Width,
                           this.VisualPrintAreaSize.Height,
                           EmphasizeTitle,

                           out _lastFontSizeAchieved,
                           out _lastSubtitleRateAchieved);

                        _textEvaluatedOnLastMeasurement = value;
                        _sizeEvaluatedOnLastMeasurement = this.VisualPrintAreaSize;
                        _fontEvaluatedOnLastMeasurement = this.FontFamily;
                    }


                    this.textOnTagTitle.FontSize = _lastFontSizeAchieved;
                    // Example: an achieved size of 20 with a rate of 0.6 gives a title at 20 and a
                    // body at 12.
                    this.textOnTagBody.FontSize = _lastFontSizeAchieved * _lastSubtitleRateAchieved;

                }

                // Lines split only on "\r\n", not a bare "\n". Empty lines are dropped unless the
                // text ends with "\r\n", in which case all pieces are kept. For example,
                // "A\r\n\r\nB" gives [A, B], but "A\r\nB\r\n" gives [A, B, ""].
                var lines = value.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                if (value.Split(new string[] { "\r\n" }, StringSplitOptions.None).LastOrDefault() == "")
                {
                    lines = value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                }


                // With EmphasizeTitle and two or more lines, the first line becomes a non-wrapping
                // title and the rest are joined into the body. Example: "A\r\n" yields [A, ""], so
                // the title is A and the body is empty but visible.
                if (this.EmphasizeTitle && lines.Count() > 1)
                {
                    this.textOnTagTitle.TextWrapping = TextWrapping.NoWrap;

                    this.textOnTagTitle.Text = lines[0];
                    this.textOnTagBody.Text = String.Join(Environment.NewLine, lines, 1, lines.Count() - 1);

                    this.textOnTagBody.Visibility = Visibility.Visible;
                }
                else
                {
                    this.textOnTagTitle.TextWrapping = TextWrapping.Wrap;

                    this.textOnTagTitle.Text = value;
                    this.textOnTagBody.Visibility = Visibility.Collapsed;
                }
            }
        }

        public Model3D Model
        {
            get { return visual3DModel.Content; }
            set
            {
                visual3DModel.Content = value;
            }
        }

        public Thickness PrintAreaMargin
        {
            get { return this.printArea.Margin; }
            set
            {
                this.printArea.Margin = value;
            }
        }
     
        public bool ShowPrintArea
        {
            get
            {
                return this.printArea.Visibility == Visibility.Visible;
            }
            set
            {
                // Hidden rather than Collapsed, so the print area keeps its layout space when not
                // shown.
                this.printArea.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool DoubleSided
        {
            get;
            set;
        }

        public Thickness PrintAreaBorderThickness
        {
            get { return this.printArea.BorderThickness; }
            set
            {
                this.printArea.BorderThickness = value;
            }
        }

        /// <summary>
        /// Only the first child animation of each storyboard is read or set. The getter reports the
        /// back-turn duration.
        /// </summary>
        public Duration AnimationDuration
        {
            get
            {
                var story1 = (this.myPort.FindResource("sbTurnToBack") as Storyboard).Children[0];
                return story1.Duration;

            }
            set
            {
                var story1 = (this.myPort.FindResource("sbTurnToBack") as Storyboard).Children[0];

                var story2 = (this.myPort.FindResource("sbTurnToFront") as Storyboard).Children[0];

                story1.Duration = value;
                story2.Duration = value;
            }
        }

        public Size TagSize
        {
            get { return new Size(this.tagSize.Width, this.tagSize.Height); }
            set
            {
                this.tagSize.Width = value.Width;
                this.tagSize.Height = value.Height;

            }
        }

        /// <summary>
        /// The print area and its Viewbox are set to the same size, but the getter reads only the
        /// print area.
        /// </summary>
        public Size VisualPrintAreaSize
        {
            get { return new Size(this.printArea.Width, this.printArea.Height); }
            set
            {
                this.printArea.Width =
                this.printAreaViewBox.Width = value.Width;


                this.printArea.Height =
                this.printAreaViewBox.Height = value.Height;
            }
        }

        private bool _shouldTurnToBack;
        /// <summary>
        /// An event is raised only when the value changes. The field is stored after raising, so a
        /// handler reading ShouldTurnToBack still sees the previous value.
        /// </summary>
        public bool ShouldTurnToBack
        {
            get { return _shouldTurnToBack; }

            set
            {
                if (value != _shouldTurnToBack)
                {
                    if (value)
                    {
                        if (this.TurnToBack != null)
                            TurnToBack(this, EventArgs.Empty);
                    }
                    else
                    {
                        if (this.TurnToFront != null)
                            TurnToFront(this, EventArgs.Empty);
                    }
                }


                _shouldTurnToBack = value;

            }
        }

        public event EventHandler TurnToBack, TurnToFront, TurnCompleted;


        public Size PrintAreaSize { get; set; }

        public Size PhysicalSize { get; set; }


        public bool EmphasizeTitle
        {
            get;
            set;
        }

        public string ProductCode
        {
            get;
            set;
        }

        public string ProductName
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Inputs and results of the last measurement in the Text setter. The text starts as null,
        /// so the first non-empty assignment always measures.
        /// </summary>
        private string _textEvaluatedOnLastMeasurement;
        private Size _sizeEvaluatedOnLastMeasurement;
        private FontFamily _fontEvaluatedOnLastMeasurement;
        private double _lastSubtitleRateAchieved, _lastFontSizeAchieved;


        #region Events

        private void TagControl_TurnToBack(object sender, EventArgs e)
        {
            var story = (Storyboard)this.myPort.FindResource("sbTurnToBack");

            if (story != null)
            {
                story.Begin();
            }
        }

        private void TagControl_TurnToFront(object sender, EventArgs e)
        {
            var story = (Storyboard)this.myPort.FindResource("sbTurnToFront");

            if (story != null)
            {
                story.Begin();
            }

        }

        /// <summary>
        /// Raised when either storyboard finishes, with this control as the sender rather than the
        /// storyboard.
        /// </summary>
        private void TagControl_TurnCompleted(object sender, EventArgs e)
        {
            if (TurnCompleted != null)
                TurnCompleted(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Recomputes the visual print area from the current PrintAreaSize and PhysicalSize once
        /// the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeToFitTag();
        }

       


    }
}
