namespace InstrumentManager.Context
{
    public class ParameterEnabled
    {
        public long Id { get; set; }

        /// <summary>
        /// The parameter whose visibility this row sets.
        /// </summary>
        public long ParameterId { get; set; }

        /// <summary>
        /// The parameter whose value is tested.
        /// </summary>
        public long IfParameter { get; set; }

        public long? IsValue { get; set; }

        public long? IsNotValue { get; set; }

        public virtual Parameters Parameters { get; set; }

        public virtual Parameters Parameters1 { get; set; }
    }
}
