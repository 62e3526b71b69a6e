namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// keys of the database instance's settings; the member name is the key on the server
    /// </summary>
    public enum SettingPrivateKey
    {
        /// <summary>
        /// Renaming a member changes the key sent, so the stored setting is no longer found.
        /// </summary>
        LocalizationSettings,
        SummaryReportSettings,
        Preferences_PDF_projections_to_include,
        Request_Quote_URL,
        RotateTopdownViewAroundYInDegrees
    }
}
