/*
 * Unit codes stored in a byte, with values spaced ten apart.
 */
namespace BelnoMex.Common
{
    public enum MeasurementUnits : byte
    {
        Degrees = 10,
        Percents = 20,
        Meters = 30, 
        Feet = 40,
        Numbers = 50
    }
}
