/*
 * Names for load-cell, preload, decimals, unit and user-level parameters; each value is the
 * member's identifier exactly, so nameof matches it.
 */
namespace InstrumentManager.Properties
{
    /// <summary>
    /// Parameter names.
    /// </summary>
    public static class ParamNames
    {
        public const string LC_Nominal_Load = "LC_Nominal_Load";
        public const string Preload = "Preload";
        public const string Range_Load_Cell_Decimals = "Range_Load_Cell_Decimals";
        public const string UnitOfMeasurement = "UnitOfMeasurement";
        public const string User_Level = "User_Level";
    }
}
