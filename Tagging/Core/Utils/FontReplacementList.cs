using System.Collections.Generic;

namespace BelbeTra.VendingMachines.Tagging.Core.Utils
{
    /// <summary>
    /// Fonts to use in place of the ones the catalogue names, from entries "From=To".
    /// </summary>
    public class FontReplacementList
    {
        private readonly Dictionary<string, string> _replacements = new Dictionary<string, string>();

        public static FontReplacementList CurrentlyList { get; } = new FontReplacementList();

        public void SetReplacements(string[] entries)
        {
            _replacements.Clear();
            foreach (var entry in entries)
            {
                if (string.IsNullOrWhiteSpace(entry))
                    continue;
                var parts = entry.Split('=');
                _replacements[parts[0].Trim()] = parts[1].Trim();
            }
        }

        /// <summary>
        /// The replacement of the font, or its own name when it has none.
        /// </summary>
        public string GetReplacement(string fontName)
        {
            return _replacements.TryGetValue(fontName, out var replacement) ? replacement : fontName;
        }
    }
}
