using InstrumentManager.Models;

namespace InstrumentManager.Services
{
    /// <summary>
    /// A value of a formula step, with the product the step uses.
    /// </summary>
    public class FormulaParameter : Parameter
    {
        private int productIndex;

        public FormulaParameter(Instrument instrument) : base(instrument)
        {
        }

        public int FormulaStepIndex { get; set; }

        public int ProductIndex
        {
            get => productIndex;
            set
            {
                productIndex = value;
                OnPropertyChanged(nameof(ProductIndex));
            }
        }

        public int ProductIndexOriginalValue { get; set; }
        public int ProductIndexDefaultValue { get; set; }
    }
}
