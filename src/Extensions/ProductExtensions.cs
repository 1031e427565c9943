/*
 * Turns a catalogue Product into the Tag that the customization and preview screens work on. ToTag
 * copies the sizes, colour, shape flags and print info, and builds a flat 3D plate through
 * CreatePlate. The back starts with the product's default text and the front starts empty. Both
 * sides get the font that the current FontReplacementList gives for the product's font name.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Utils;
using BelbeTra.VendingMachines.Tagging.Objects;

namespace BelbeTra.VendingMachines.Tagging.UI.Extensions
{
    public static class ProductExtensions
    {
        /// <summary>
        /// TagControl's camera measures the tag in millimetres / 1000.
        /// </summary>
        private const double CK_ModelScale = 1000;

        public static Tag ToTag(this Product product)
        {
            // One FontFamily object is shared by both sides. It is built from the replacement
            // name, not from PrintInfo.FontName directly.
            var font = new FontFamily(FontReplacementList.CurrentlyList.GetReplacement(product.PrintInfo.FontName));
            var physicalSize = new Size(product.Width, product.Height);

            return new Tag
            {
                ProductCode = product.Code,
                PhysicalSize = physicalSize,
                PrintArea = new Size(product.PrintAreaWidth, product.PrintAreaHeight),
                Model = CreatePlate(physicalSize, product.DarkColor),
                DoubleSided = product.DoubleSided,
                DarkColor = product.DarkColor,
                IsMedal = product.Shape == Shape.Medal,
                IsBigMedal = product.Shape == Shape.BigMedal,
                IsHeart = product.Shape == Shape.Heart,
                IsArmy = product.Shape == Shape.Army,
                PrintInfo = product.PrintInfo,
                TextToEngraveOnFront = string.Empty,
                TextToEngraveOnBack = product.PrintInfo.DefaultText,
                FontToEngraveOnFront = font,
                FontToEngraveOnBack = font
            };
        }

        /// <summary>
        /// A flat plate of the tag's size, centred on the origin and seen from both sides.
        /// </summary>
        private static Model3D CreatePlate(Size physicalSize, bool darkColor)
        {
            // These are half-extents in model units. For example, a 30 x 20 mm tag gives x = 0.015
            // and y = 0.01, so the plate spans -0.015..0.015 by -0.01..0.01.
            double x = physicalSize.Width / CK_ModelScale / 2, y = physicalSize.Height / CK_ModelScale / 2;
            // The corners run counter-clockwise seen from +z, and the triangles 0-1-2 and 0-2-3
            // cover the rectangle, so the front face points to +z.
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { new Point3D(-x, -y, 0), new Point3D(x, -y, 0), new Point3D(x, y, 0), new Point3D(-x, y, 0) },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
            };
            var material = new DiffuseMaterial(darkColor ? Brushes.DimGray : Brushes.Silver);
            var plate = new GeometryModel3D(mesh, material) { BackMaterial = material };
            // Freezing makes the model read-only, so it can be used from other threads. Any later
            // change to it throws.
            plate.Freeze();
            return plate;
        }
    }
}
