using InstrumentManager.Helpers;

namespace InstrumentManager.Models
{
    /// <summary>
    /// Auto is 0, so an unset ChSelectionState reads as Auto. Channel1 and Channel2 are the states
    /// the main window opens the multichannel window in from RF1_ON: Auto when it is 1, else manual.
    /// </summary>
    public enum ChSelectionState { Auto, ManualReadOnly, ManualEdit, Channel1 = Auto, Channel2 = ManualReadOnly }
}
