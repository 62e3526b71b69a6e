namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// the log groups (localization keys) that the products bank's bookkeeping files report their errors under
    /// </summary>
    public static class CommonLogGroups
    {
        /// <summary>
        /// A const. CommonLogGroupsV1.Error is this same value.
        /// </summary>
        public const LocalizationKey UnexpectedError = LocalizationKey._101;
    }
}
