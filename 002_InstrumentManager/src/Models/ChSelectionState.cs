using InstrumentManager.Helpers;

namespace InstrumentManager.Models
{
    /// <summary>
    /// Auto is 0, so an unset ChSelectionState reads as Auto.
    /// </summary>
    public enum ChSelectionState { Auto, ManualReadOnly, ManualEdit, Channel1, Channel2 }
}
