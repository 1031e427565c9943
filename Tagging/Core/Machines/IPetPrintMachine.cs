using System;
using System.Collections.Generic;

namespace BelbeTra.VendingMachines.Tagging.Core.Machines
{
    public interface IPetPrintMachine : IDisposable
    {
        MachineType Type { get; }
        TagPrinter TagPrinter { get; }
        IDictionary<string, string> SpecificMachineSettings { get; }

        /// <summary>
        /// The product comes from a card read by the machine's reader, not from a selector.
        /// </summary>
        bool AutoIdentifyProduct { get; }
        bool HasDrawer { get; }
        bool HasController { get; }
        bool HasCNCController { get; }

        void StartupRoutine(StartupParameters parameters);
    }
}
