namespace BelbeTra.VendingMachines.Tagging.Objects
{
    /// <summary>
    /// A card read by the machine's reader: its id, the engravings left on it and its product code.
    /// </summary>
    public class CardInfo
    {
        public string CardID { get; set; }
        public int ReadAvailable { get; set; }
        public string Product { get; set; }

        public CardInfo Clone()
        {
            return (CardInfo)MemberwiseClone();
        }
    }
}
