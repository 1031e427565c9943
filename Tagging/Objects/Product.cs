using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelbeTra.VendingMachines.Tagging.Objects
{
    public enum Shape
    {
        Bone,
        Medal,
        BigMedal,
        Heart,
        Army
    }

    /// <summary>
    /// How the text is laid out on the tag.
    /// </summary>
    public class PrintInfo
    {
        public bool EmphasizeTitle { get; set; }
        public string FontName { get; set; }
        public string DefaultText { get; set; }
    }

    /// <summary>
    /// A product of the catalogue; sizes are in millimetres.
    /// </summary>
    public class Product
    {
        public string Code { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Shape Shape { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double PrintAreaWidth { get; set; }
        public double PrintAreaHeight { get; set; }
        public bool DoubleSided { get; set; }
        public bool DarkColor { get; set; }
        public PrintInfo PrintInfo { get; set; }
    }
}
