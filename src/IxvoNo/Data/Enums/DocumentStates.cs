/*
 * Sequential byte values rather than flags, so HasOfflinePendingChanges is 3 in its own right.
 */
namespace IxvoNo.Data.Enums
{
    public enum DocumentStates : byte
    {
        None = 0,
		CloudOnly = 1,
		AvailableOffline = 2,
		HasOfflinePendingChanges = 3
    }
}
