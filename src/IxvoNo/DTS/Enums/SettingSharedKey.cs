namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// keys of the server-wide settings (mail recipient lists); the member name is the key on the server
    /// </summary>
    public enum SettingSharedKey
    {
        /// <summary>
        /// The member name is sent as is, so renaming a member loses the stored value.
        /// </summary>
        LoggerRecipients,
        UserReportRecipients,
        ImageReadFail_Mails,
        SelfTest_Mails
    }
}
