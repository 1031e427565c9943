/*
 * Holds one customer's answers: five ratings of one to five stars and a free-text remark.
 */
namespace BelbeTra.VendingMachines.Tagging.Core
{
    /// <summary>
    /// The star count given by the customer.
    /// </summary>
    public enum SatisfactionLevel
    {
        /// <summary>
        /// Each value equals its star count; an unset rating holds 0, which matches no member.
        /// </summary>
        VeryUnsatisfied = 1,
        Unsatisfied = 2,
        Indifferent = 3,
        Satisfied = 4,
        VerySatisfied = 5
    }

    public class Survey
    {
        public SatisfactionLevel OverallSatisfactionLevel { get; set; }
        public SatisfactionLevel ProductSatisfactionLevel { get; set; }
        public SatisfactionLevel PriceSatisfactionLevel { get; set; }
        public SatisfactionLevel StoreSatisfactionLevel { get; set; }
        public SatisfactionLevel MachineSatisfactionLevel { get; set; }
        public string Observation { get; set; }
    }
}
