using System;

namespace BelbeTra.VendingMachines.Tagging.Objects
{
    /// <summary>
    /// What the machine reports of itself to the sync server.
    /// </summary>
    public class MachineInfo
    {
        public string SerialNumber { get; set; }
        public int EngravingsStarted { get; set; }
        public int EngravingsEnded { get; set; }
        public int JobsExecuted { get; set; }
        public string FirmwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public DateTime SoftwareVersionDate { get; set; }
        public string Hash { get; set; }
    }
}
