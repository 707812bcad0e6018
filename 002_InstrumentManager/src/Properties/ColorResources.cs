namespace InstrumentManager.Properties
{
    /// <summary>
    /// Theme keys (used through nameof).
    /// </summary>
    public static class ColorResources
    {
        public const string Sprite = "Sprite";
        public const string Highlighted = "Highlighted";
        public const string Foreground = "Foreground";
    }
}
