/*
 * Aliases the model's configuration and custom-tab file extensions; both are compile-time
 * constants taken from Models.Constants.
 */
namespace InstrumentManager.Properties
{
    public static class DataFiles
    {
        public const string ConfExtension = Models.Constants.ConfigurationFileExtension;
        public const string CustomTabFileName = Models.Constants.CustomTabConfigurationFileExtension;
    }
}
