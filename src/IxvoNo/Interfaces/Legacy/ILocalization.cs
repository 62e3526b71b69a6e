using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces.Legacy
{
    /// <summary>
    /// the UI's localizer: a key's text in the current language
    /// </summary>
    public interface ILocalization
    {
        /// <summary>
        /// Returns the key's text in the current language.
        /// </summary>
        string Localize(LocalizationKey key);
    }
}
