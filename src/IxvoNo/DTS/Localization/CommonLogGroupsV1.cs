namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// the older name of the log groups: its Error is the unexpected error group
    /// </summary>
    public static class CommonLogGroupsV1
    {
        /// <summary>
        /// A const, so callers compile its value in and must be rebuilt if it changes.
        /// </summary>
        public const LocalizationKey Error = CommonLogGroups.UnexpectedError;
    }
}
