/*
 * Byte-backed member roles; zero is Error, so an unset value reads as Error, not Undefined.
 */
namespace IxvoNo.Data.Enums
{
	public enum TeamMemberTypes : byte
	{
		Error = 0,
		Undefined = 1,
		JustCreated =2,
		TeamDesigner = 3,
		TeamLead = 4,
		TeamOwner = 5
	}
}
