using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using System.Collections.Generic;

namespace InstrumentManager.Models
{
    /// <summary>
    /// The list properties are not initialized here and stay null until assigned.
    /// </summary>
    public class Option
    {
        /// <summary>
        /// Option Id, as defined in the GSD file or in the options file.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Name of the option, as found in options file.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Notes of the option.
        /// </summary>
        public string Notes { get; set; }
        /// <summary>
        /// Display Name returns resource string if name is found in the Options resources.
        /// </summary>
        public string DisplayName
        {
            // Resolved on every read, not cached, so ToString always shows the current lookup
            // result.
            get { return IMUtilities.ResxOrValue(Name, Notes, typeof(Options)); }
        }
        /// <summary>
        /// Linked Option Id.
        /// </summary>
        public long LinkedId { get; set; }
        /// <summary>
        /// Linked Option Name.
        /// </summary>
        public string LinkedName { get; set; }
        /// <summary>
        /// Linked Option comment.
        /// </summary>
        public string LinkedComment { get; set; }
        /// <summary>
        /// Active option value, as defined in the GSD file or in the options file.
        /// </summary>
        public long ActiveValue { get; set; }
        /// <summary>
        /// List of programs enabled by this option code.
        /// </summary>
        public List<long> Programs { get; set; }
        /// <summary>
        /// List of approvals enabled by this option code.
        /// </summary>
        public List<string> Approvals { get; set; }
        /// <summary>
        /// List with Hardware codes enabled by this option.
        /// </summary>
        public List<long> HWCodes { get; set; }
        /// <summary>
        /// List of influences over the instrument functions by the option, complete with Ids and Applied value.
        /// </summary>
        public List<OptInfluence> Influences { get; set; }

        /// <summary>
        /// Options are equal when their Id matches, regardless of name, values or lists. Hash-based
        /// collections therefore keep one option per Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Option option &&
                   Id == option.Id;
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// This is a struct, so reading an element from Influences yields a copy. Setting AppliedValue
    /// on that copy leaves the list unchanged.
    /// </summary>
    public struct OptInfluence
    {
        public long Id { get; set; }
        public long AppliedValue { get; set; }
    }
}
