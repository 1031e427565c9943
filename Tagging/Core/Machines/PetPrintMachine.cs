/*
 * Builds a machine from a type and a tag printer, takes the type's merged settings, and reads its
 * feature flags from them. StartupRoutine connects the printer and then checks only the boards
 * those settings say the type has. Dispose passes on to the printer, so the machine owns it.
 */
using System.Collections.Generic;
using BelbeTra.VendingMachines.Tagging.Core.Exceptions;
using BelbeTra.VendingMachines.Tagging.Core.Utils;
using BelbeTra.VendingMachines.Tagging.Utils;

namespace BelbeTra.VendingMachines.Tagging.Core.Machines
{
    /// <summary>
    /// Every machine type: its flags and settings come from its section of MachineSettings.json.
    /// </summary>
    public class PetPrintMachine : IPetPrintMachine
    {
        private const string CK_CNCNotConnected = "Não foi possível conectar a gravadora na porta {0}.";
        private const string CK_ControllerNotConnected = "Não foi possível conectar o painel de controle na porta {0}.";

        public PetPrintMachine(MachineType type, TagPrinter tagPrinter)
        {
            Type = type;
            TagPrinter = tagPrinter;
            // The settings are read once, here. The flags below parse the stored string on each
            // access with the invariant culture, and a key missing from both sections makes the
            // property throw, as the dictionary indexer does.
            SpecificMachineSettings = SettingsUtils.MachineSettingsFor(type).Settings;
        }

        public MachineType Type { get; }
        public TagPrinter TagPrinter { get; }
        public IDictionary<string, string> SpecificMachineSettings { get; }

        public bool AutoIdentifyProduct => SpecificMachineSettings.SettingAs<bool>("AutoIdentifyProduct");
        public bool HasDrawer => SpecificMachineSettings.SettingAs<bool>("HasDrawer");
        public bool HasController => SpecificMachineSettings.SettingAs<bool>("HasController");
        public bool HasCNCController => SpecificMachineSettings.SettingAs<bool>("HasCNCController");

        public void StartupRoutine(StartupParameters parameters)
        {
            TagPrinter.Connect(parameters);

            // The CNC check comes before the controller check, so when both boards are missing the
            // exception names the CNC port.
            if (HasCNCController && !TagPrinter.IsCNCConnected)
                throw new MachineNotConnectedException(string.Format(CK_CNCNotConnected, parameters.CNCPort));

            if (HasController && !TagPrinter.IsControllerConnected)
                throw new MachineNotConnectedException(string.Format(CK_ControllerNotConnected, parameters.ControllerPort));
        }

        public void Dispose()
        {
            TagPrinter.Dispose();
        }
    }
}
