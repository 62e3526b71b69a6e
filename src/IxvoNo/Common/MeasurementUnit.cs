namespace IxvoNo.Common
{
    /// <summary>
    /// a system of sizes (Metric, Imperial) or a unit of one (Centimeter and Meter are metric, Feet and InchFractional imperial)
    /// </summary>
    public enum MeasurementUnit
    {
        Metric,
        Imperial,
        Centimeter,
        Meter,
        Feet,
        InchFractional
    }
}
