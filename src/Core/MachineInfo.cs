/*
 * Keeps the running machine in one static property, which CreateMachine replaces with a new
 * PetPrintMachine on each call. MachineConnectionInfo only groups a machine type with its board
 * ports and baud rates.
 */
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Machines;

namespace BelbeTra.VendingMachines.Tagging.UI.Core
{
    /// <summary>
    /// The machine the program runs, created on each startup pass.
    /// </summary>
    public static class MachineInfo
    {
        public static IPetPrintMachine CurrentMachine { get; private set; }

        public static void CreateMachine(MachineType type, TagPrinter tagPrinter)
        {
            // The settings file is read here, inside the PetPrintMachine constructor.
            CurrentMachine = new PetPrintMachine(type, tagPrinter);
        }

        public class MachineConnectionInfo
        {
            public MachineType MachineType { get; set; }
            public string CNCCOMPort { get; set; }
            public int CNCBaudRate { get; set; }
            public string ControllerCOMPort { get; set; }
            public int ControllerBaudRate { get; set; }
        }
    }
}
