namespace RestoreData
{
    public static class Resources
    {
        /// <summary>
        /// Hardware code, name and serial number; RestoreInstrumentWindow splits the name on '_'.
        /// </summary>
        public const string BinaryFormat = "{0}_{1}_{2}";

        /// <summary>
        /// Extension of a restore file.
        /// </summary>
        public const string NitroText = ".nitro";

        /// <summary>
        /// Put between the restore name and the firmware file name of the firmware copy.
        /// </summary>
        public const string FWText = "_FW_";

        public const string SaveFailed = "SaveFailed";
        public const string FileDialogFilter = "Restore files (*" + NitroText + ")|*" + NitroText;
    }
}
