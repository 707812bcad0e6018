/*
 * Chooses between showing all items or only differences; ShowAll is zero, so it is the default.
 */
namespace InstrumentManager.Windows
{
    public enum CompareFilter { ShowAll, ShowDifferences}
}
