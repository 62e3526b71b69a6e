namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// a byte on the wire; (Language)255 means none chosen
    /// </summary>
    public enum Language : byte { Undefined, English, German, French, Spanish, Italian, Any = 254 }
}
