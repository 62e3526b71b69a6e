namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// localization keys by topic, for keys that the LocalizationKey enum does not name
    /// </summary>
    public static class Keys
    {
        public static class General
        {
            /// <summary>
            /// Made once. Keepers compare by their text, so new LocalizationKeyKeeper("Width")
            /// equals Width.
            /// </summary>
            public static readonly LocalizationKeyKeeper Length = new LocalizationKeyKeeper("Length");
            public static readonly LocalizationKeyKeeper Width = new LocalizationKeyKeeper("Width");
            public static readonly LocalizationKeyKeeper Height = new LocalizationKeyKeeper("Height");
        }
    }
}
