namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// a user's rights, lowest first; a byte on the wire. The UI names each level in several ways
    /// </summary>
    public enum AccessLevel : byte
    {
        /// <summary>
        /// Each alias is the same number, so ToString may give any of a level's names.
        /// </summary>
        User = 0, TeamUser = User,
        TeamAdmin = 1, Controller = TeamAdmin, content_moderator = TeamAdmin,
        TeamOwner = 2, Administrator = TeamOwner, CompanyAdministrator = TeamOwner,
        GlobalAdmin = 3, Master = GlobalAdmin, ApplicationAdministrator = GlobalAdmin, super_user = GlobalAdmin
    }
}
