namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// keys of a team's meta data; the member name is the key on the server
    /// </summary>
    public enum TeamMetaDataKey
    {
        /// <summary>
        /// Renaming the member changes the key, and the stored data is then not found.
        /// </summary>
        SummaryReportSettings
    }
}
