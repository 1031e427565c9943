/*
 * Reads MachineSettings.json from the program folder on every call. The file is a JSON object of
 * sections, each mapping setting names to strings, and the method returns one flat dictionary for
 * a machine type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BelbeTra.VendingMachines.Tagging.Core.Utils
{
    public class MachineSettings
    {
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
    }

    public static class SettingsUtils
    {
        private const string CK_SettingsFile = "MachineSettings.json";
        private const string CK_DefaultSection = "Default";

        /// <summary>
        /// The Default section of MachineSettings.json with the type's own section laid over it.
        /// </summary>
        public static MachineSettings MachineSettingsFor(MachineType type)
        {
            var sections = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CK_SettingsFile)));

            var result = new MachineSettings();
            // Default is applied first, so the type's section overwrites it key by key: Default
            // {HasDrawer: false, HasController: true} with Kiosk {HasDrawer: true} gives Kiosk
            // both true. A missing section is skipped.
            foreach (var section in new[] { CK_DefaultSection, type.ToString() })
            {
                if (sections.TryGetValue(section, out var values))
                    foreach (var pair in values)
                        result.Settings[pair.Key] = pair.Value;
            }
            return result;
        }
    }
}
