/*
 * Two unit types with large explicit values, separate from the byte-backed MeasurementUnits codes.
 */
namespace IxvoNo.Data.Enums
{
	public enum MeasurementUnitType
	{
		Meters = 65000,
		Feet = 65001,
	}
}
