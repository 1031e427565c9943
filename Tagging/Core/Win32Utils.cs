/*
 * Reads this computer's processor and memory figures through WMI and compares them with a minimum
 * to decide whether videos may play. It also restarts or shuts down Windows at once through the
 * shutdown command.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace BelbeTra.VendingMachines.Tagging.Core
{
    public static class Win32Utils
    {
        private const string CK_NamesSeparator = ";";

        /// <summary>
        /// A machine's hardware, or the minimum asked of it: then the processor name holds the
        /// rejected processor names, separated by ';'.
        /// </summary>
        public class SystemInfo
        {
            public SystemInfo(double ghz, int coreQty, int logicalCoreQty, string processorsNames, double memoryGb)
            {
                GHz = ghz;
                CoreQty = coreQty;
                LogicalCoreQty = logicalCoreQty;
                ProcessorName = processorsNames;
                Memory = memoryGb;
            }

            public double GHz { get; }
            public string ProcessorFamily { get; set; }
            public string ProcessorName { get; }
            public int CoreQty { get; }
            public int LogicalCoreQty { get; }
            public double Memory { get; }
        }

        /// <summary>
        /// Reads the processors (Win32_Processor) and the memory (Win32_ComputerSystem) through WMI.
        /// </summary>
        public static SystemInfo GetSystemInfo()
        {
            double mhz = 0, memoryBytes = 0;
            int cores = 0, logicalCores = 0;
            string family = null, names = null;

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                foreach (var processor in searcher.Get())
                {
                    // With several processors, the clock is the highest MaxClockSpeed in MHz and
                    // the cores and logical cores are summed. The family is the last processor's
                    // Caption, and the names are joined with ';'.
                    mhz = Math.Max(mhz, Convert.ToDouble(processor["MaxClockSpeed"]));
                    cores += Convert.ToInt32(processor["NumberOfCores"]);
                    logicalCores += Convert.ToInt32(processor["NumberOfLogicalProcessors"]);
                    family = (string)processor["Caption"];
                    names = names == null ? (string)processor["Name"] : names + CK_NamesSeparator + processor["Name"];
                }

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                foreach (var system in searcher.Get())
                    memoryBytes += Convert.ToDouble(system["TotalPhysicalMemory"]);

            // MHz becomes GHz and bytes become GiB: 3400 MHz gives 3.4, and 17179869184 bytes
            // gives 16. When no processor is found, the clock and counts stay 0 and the name stays
            // null.
            return new SystemInfo(mhz / 1000, cores, logicalCores, names, memoryBytes / (1024 * 1024 * 1024)) { ProcessorFamily = family };
        }

        public static bool isCPUVideoEnable(SystemInfo minimum)
        {
            // Runs both WMI queries on every call.
            return isCPUVideoEnable(minimum, GetSystemInfo());
        }

        /// <summary>
        /// Videos need the minimum clock, cores, logical cores and memory, and a processor whose
        /// name holds none of the rejected names (case ignored).
        /// </summary>
        public static bool isCPUVideoEnable(SystemInfo minimum, SystemInfo actual)
        {
            // Minimum names "Celeron; Atom" give the entries Celeron and Atom, so an actual
            // "Intel(R) Celeron(R) N4000" is refused whatever its figures. A null or empty list
            // refuses nothing.
            var rejected = (minimum.ProcessorName ?? string.Empty)
                .Split(new[] { CK_NamesSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim())
                .Where(name => name.Length > 0);

            // Each figure must be at least the minimum; a null actual name matches no rejected
            // entry.
            return actual.GHz >= minimum.GHz
                && actual.CoreQty >= minimum.CoreQty
                && actual.LogicalCoreQty >= minimum.LogicalCoreQty
                && actual.Memory >= minimum.Memory
                && !rejected.Any(name => (actual.ProcessorName ?? string.Empty).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static void Restart()
        {
            // /r restarts and /t 0 sets no delay; the process is started without waiting for it.
            Process.Start("shutdown", "/r /t 0");
        }

        public static void ShutDown()
        {
            Process.Start("shutdown", "/s /t 0");
        }
    }
}
