namespace BelbeTra.VendingMachines.Tagging.Core
{
    /// <summary>
    /// The models of engraving machine; Settings.MachineType holds the int of one.
    /// </summary>
    public enum MachineType
    {
        Kiosk,
        Pequeno,
        Medio,
        MedioPlus,
        V4,
        PetScribber,
        NO_FRONT_IMAGE
    }
}
