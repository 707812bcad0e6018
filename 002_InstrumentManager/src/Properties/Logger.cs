/*
 * Holds a single log key whose value equals its identifier.
 */
namespace InstrumentManager.Properties
{
    public static class Logger
    {
        public const string ExceptionMessage = "ExceptionMessage";
    }
}
