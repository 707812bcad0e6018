/*
 * Message keys for Modbus error codes and two general errors, each equal to its own identifier,
 * plus the configuration file extension, which is taken from the model constants so the two can
 * never differ.
 */
namespace InstrumentManager.Properties
{
    public static class Strings
    {
        /// <summary>
        /// The numbering has gaps: there is no key for 1, 6, 9, 10 or 11.
        /// </summary>
        public const string ModbusError2 = "ModbusError2";
        public const string ModbusError3 = "ModbusError3";
        public const string ModbusError4 = "ModbusError4";
        public const string ModbusError5 = "ModbusError5";
        public const string ModbusError7 = "ModbusError7";
        public const string ModbusError8 = "ModbusError8";
        public const string ModbusError12 = "ModbusError12";
        public const string ModbusError13 = "ModbusError13";
        public const string ModbusError14 = "ModbusError14";
        public const string ModbusError15 = "ModbusError15";
        public const string ModbusError16 = "ModbusError16";
        public const string ModbusError17 = "ModbusError17";
        public const string ModbusError18 = "ModbusError18";
        public const string ModbusError19 = "ModbusError19";

        /// <summary>
        /// Extension of a saved configuration file.
        /// </summary>
        public const string CFG = Models.Constants.ConfigurationFileExtension;

        public const string E002 = "E002";
        public const string E003 = "E003";
    }
}
