/*
 * Constant strings, each equal to its own identifier, so nameof of a member and its value match.
 */
namespace InstrumentManager.Properties
{
    public static class BaseStrings
    {
        public const string F0InstrumentParameters = "F0InstrumentParameters";
        public const string Parity0_ReceivedImageForParameter_1_InSector_2 = "Parity0_ReceivedImageForParameter_1_InSector_2";
        public const string Page_X16_Ok = "Page_X16_Ok";
    }
}
