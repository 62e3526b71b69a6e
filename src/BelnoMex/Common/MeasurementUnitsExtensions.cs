/*
 * Extension methods map a MeasurementUnits value to a length factor, a display symbol and a fixed
 * GUID, and map a GUID back to a unit. ToGuid and FromGuid share the two static GUIDs, so only
 * Meters and Feet round-trip. Any other input is logged through the log keeper and replaced by a
 * fallback value rather than thrown.
 */
using System;
using IxvoNo;

namespace BelnoMex.Common
{
    public static class MeasurementUnitsExtensions
    {
        private static Guid metersGuid = new Guid("b4a1e21e-66f2-8b49-b125-658f9275dd19");
        private static Guid feetGuid = new Guid("47dac180-c984-944a-8e56-e7b4c5b3250b");

        /// <summary>
        /// Returns the factor that converts one unit to the base length. Feet gives 0.3048, so 10
        /// feet gives 3.048. Percents gives 0.01, and every other unit, Meters included, gives 1.
        /// </summary>
        public static float GetUnitLength(this MeasurementUnits unit)
        {
            switch (unit)
            {
                case MeasurementUnits.Percents: return 0.01f;
                case MeasurementUnits.Feet: return 0.3048f;
                default: return 1;
            }
        }

        /// <summary>
        /// Meters and Feet symbols come from the localization service. Numbers and any unit not
        /// listed give an empty string.
        /// </summary>
        public static string GetSymbol(this MeasurementUnits unit)
        {
            switch (unit)
            {
                case MeasurementUnits.Degrees: return "°";
                case MeasurementUnits.Percents: return "%";
                case MeasurementUnits.Meters: return Core_old.GetLocalization().Localize(IxvoNo.DTS.Localization.LocalizationKey.measure_unit_meters);
                case MeasurementUnits.Feet: return Core_old.GetLocalization().Localize(IxvoNo.DTS.Localization.LocalizationKey.measure_unit_feet);
                case MeasurementUnits.Numbers: return string.Empty;
            }

            return string.Empty;
        }



        /// <summary>
        /// Units other than Meters and Feet get a fresh random Guid after logging. That result
        /// never equals either stored GUID, so FromGuid on it falls back to Meters.
        /// </summary>
        public static Guid ToGuid(this MeasurementUnits unit)
        {
            switch (unit)
            {

                case MeasurementUnits.Meters:
                    return metersGuid;
                case MeasurementUnits.Feet:
                    return feetGuid;

                default:
                    Core_old.GetLogKeeper().LogException(typeof(MeasurementUnits), IxvoNo.DTS.Localization.LocalizationKey.unknown_iep_error_occured,
                        new InvalidOperationException("can't cast " + unit + " to guid"));
                    return Guid.NewGuid();
            }
        }
        /// <summary>
        /// An unrecognized GUID is logged and read as Meters, so callers cannot tell it apart from
        /// a real Meters GUID.
        /// </summary>
        public static MeasurementUnits FromGuid(this Guid guid)
        {
            if (guid == metersGuid)
                return MeasurementUnits.Meters;
            if (guid == feetGuid)
                return MeasurementUnits.Feet;

            Core_old.GetLogKeeper().LogException(typeof(MeasurementUnits), IxvoNo.DTS.Localization.LocalizationKey.unknown_iep_error_occured,
                        new InvalidOperationException("can't cast " + guid + " to measure unit"));

            return MeasurementUnits.Meters;
        }
    }
}
