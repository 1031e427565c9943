using System;

namespace BelbeTra.VendingMachines.Tagging.Core.Exceptions
{
    /// <summary>
    /// A board that the machine type has did not connect.
    /// </summary>
    public class MachineNotConnectedException : Exception
    {
        public MachineNotConnectedException(string message) : base(message)
        {
        }
    }
}
