using IxvoNo.DTS.Enums;

namespace IxvoNo.DTS
{
    /// <summary>
    /// the access level that the teams list calls Manager: the one who manages every team
    /// </summary>
    public static class UserAccessLevels
    {
        /// <summary>
        /// An alias, so a check against Manager is a check against GlobalAdmin.
        /// </summary>
        public const AccessLevel Manager = AccessLevel.GlobalAdmin;
    }
}
