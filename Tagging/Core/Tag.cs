/*
 * Holds a tag during customization: the product's physical and printable sizes, its 3D model and
 * shape flags, and the text and font for each side. The computed properties compare the entered
 * texts with the product's default text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BelbeTra.VendingMachines.Tagging.Objects;

namespace BelbeTra.VendingMachines.Tagging.Core
{
    /// <summary>
    /// A tag being customized: the product's sizes (mm), shape and print info, and the texts and
    /// fonts to engrave on each side.
    /// </summary>
    public class Tag : IDisposable
    {
        public string CardCode { get; set; }
        public string ProductCode { get; set; }
        public Size PhysicalSize { get; set; }
        public Size PrintArea { get; set; }
        public Model3D Model { get; set; }
        public bool DoubleSided { get; set; }
        public bool DarkColor { get; set; }
        public bool IsMedal { get; set; }
        public bool IsBigMedal { get; set; }
        public bool IsHeart { get; set; }
        public bool IsArmy { get; set; }
        public PrintInfo PrintInfo { get; set; }
        public string TextToEngraveOnFront { get; set; }
        public string TextToEngraveOnBack { get; set; }
        public FontFamily FontToEngraveOnFront { get; set; }
        public FontFamily FontToEngraveOnBack { get; set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(TextToEngraveOnFront) && string.IsNullOrWhiteSpace(TextToEngraveOnBack); }
        }

        public bool IsTextCustomized
        {
            // Throws when PrintInfo is null. A whitespace-only front text counts as untouched,
            // while any change to the back counts as customized, even one that only trims spaces.
            get { return TextToEngraveOnBack != PrintInfo.DefaultText || !string.IsNullOrWhiteSpace(TextToEngraveOnFront); }
        }

        /// <summary>
        /// A line of the default text is still on the back.
        /// </summary>
        public bool IsIncomplete
        {
            get
            {
                // Each non-blank default line is trimmed and searched for in the back text. With
                // the default text "Name\nPhone" and the back text "Rex\nPhone", the line "Phone"
                // is found, so the tag is incomplete.
                return (PrintInfo.DefaultText ?? string.Empty)
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(line => !string.IsNullOrWhiteSpace(line))
                    .Any(line => (TextToEngraveOnBack ?? string.Empty).Contains(line.Trim()));
            }
        }

        public void Dispose()
        {
            // Only drops the model reference; no other property is cleared.
            Model = null;
        }
    }
}
