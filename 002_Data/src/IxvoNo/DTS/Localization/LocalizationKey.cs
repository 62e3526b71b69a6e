namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// keys of the UI's texts; the member name is the key in the server's language packs
    /// </summary>
    public enum LocalizationKey
    {
        OpenFileDialogTitle,
        SaveFileDialogTitle,
        SaveFileDialogMessage,
        ImageFileUploaderWelcomeText,
        ImageFileUploaderWrongFormatHeader,
        ImageFileUploaderWrongFormatText
    }
}
