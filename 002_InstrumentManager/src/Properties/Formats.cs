/*
 * One format key whose value is its own identifier.
 */
namespace InstrumentManager.Properties
{
    public static class Formats
    {
        public const string I067 = "I067";
    }
}
