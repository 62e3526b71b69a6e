namespace IxvoNo.DTS
{
    /// <summary>
    /// whether a document can be opened offline. The documents list names the same values AvailableOffline (all of it is on disk),
    /// Cloud (only on the server) and OfflineChanges (changes still wait to be sent)
    /// </summary>
    public enum DocumentAvailability
    {
        /// <summary>
        /// Undefined is 0, the value of an unset field. Each alias equals its base member, so both
        /// cannot be switch cases.
        /// </summary>
        Undefined,
        Restricted,
        NotAvailable,
        Available,

        AvailableOffline = Available,
        Cloud = NotAvailable,
        OfflineChanges = Restricted
    }
}
