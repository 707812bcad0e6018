/*
 * Exception-message keys; each value is the member's own name, code suffix included.
 */
namespace InstrumentManager.Properties
{
    public static class ExceptionMessages
    {
        public const string ExceptionGetOnlineVersions_E024 = "ExceptionGetOnlineVersions_E024";
        public const string ReadingDbVersion_E008 = "ReadingDbVersion_E008";
    }
}
