/*
 * Two bundle packing modes; Online is the default zero value.
 */
namespace IxvoNo.Data.Enums
{
	public enum BundlePackMode
	{
		Online,	Offline,
	}
}
