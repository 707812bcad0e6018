/*
 * Enumerates hardware types with explicit values; None is zero and so the default.
 */
namespace InstrumentManager.Helpers
{
    public enum HwType
    {
        None = 0,
        Tlb = 1,
        Multichannel = 2,
        Wxxx = 3,
        LCB = 4
    }
}
