using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace BelbeTra.VendingMachines.Tagging.Core
{
    public static class TextUtils
    {
        /// <summary>
        /// Size of the body against the title when the title is emphasized.
        /// </summary>
        private const double CK_SubtitleRate = 0.6;
        private const double CK_MinFontSize = 1;
        private const double CK_MaxFontSize = 400;
        private const double CK_FontSizePrecision = 0.5;
        private const string CK_LineBreak = "\r\n";

        /// <summary>
        /// Finds the largest font size at which the text fits width x height. With emphasizeTitle
        /// and more than one line, the first line is the title and the rest is measured at
        /// CK_SubtitleRate of that size.
        /// </summary>
        public static void GetRatesForText(string text, FontFamily fontFamily, double width, double height, bool emphasizeTitle,
            out double fontSize, out double subtitleRate)
        {
            var lines = text.Split(new[] { CK_LineBreak }, StringSplitOptions.None);
            var hasTitle = emphasizeTitle && lines.Length > 1;
            subtitleRate = hasTitle ? CK_SubtitleRate : 1;
            var title = hasTitle ? lines[0] : text;
            var body = hasTitle ? string.Join(CK_LineBreak, lines, 1, lines.Length - 1) : null;

            double low = CK_MinFontSize, high = CK_MaxFontSize;
            while (high - low > CK_FontSizePrecision)
            {
                var size = (low + high) / 2;
                var titleSize = Measure(title, fontFamily, size);
                var bodySize = body == null ? new Size(0, 0) : Measure(body, fontFamily, size * subtitleRate);
                if (Math.Max(titleSize.Width, bodySize.Width) <= width && titleSize.Height + bodySize.Height <= height)
                    low = size;
                else
                    high = size;
            }
            fontSize = low;
        }

        private static Size Measure(string text, FontFamily fontFamily, double fontSize)
        {
            var formattedText = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, Brushes.Black, 1.0);
            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
