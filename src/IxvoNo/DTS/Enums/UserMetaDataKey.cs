namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// keys of a user's meta data; the member name is the key on the server
    /// </summary>
    public enum UserMetaDataKey
    {
        /// <summary>
        /// Renaming a member changes its server key and leaves its stored data unread.
        /// </summary>
        CustomerID,
        ArtboardState,
        ScreenshotEditorArtboardState,
        ScreenshotShowGridLinesToggleState
    }
}
