namespace InstrumentManager.Properties
{
    public static class GlobalMembers
    {
        /// <summary>
        /// Theme brush keys.
        /// </summary>
        public const string CHARTTOOLTIP_BORDER_BRUSH = "CHARTTOOLTIP_BORDER_BRUSH";
        public const string MDGRAYBRUSH = "MDGRAYBRUSH";
        public const string YELLOWCHART_BRUSH = "YELLOWCHART_BRUSH";

        /// <summary>
        /// Typed decimal mark that is replaced by Settings.DecimalSeparator before parsing.
        /// </summary>
        public const string DECIMALPOINTCHAR = ",";
    }
}
