namespace BotTangoSerial
{
    /// <summary>
    /// Library-wide settings, filled by SerialLibrary.Setup.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Decides which bridge a starting controller opens.
        /// </summary>
        public static SerialMode SerialMode { get; set; }
    }
}
