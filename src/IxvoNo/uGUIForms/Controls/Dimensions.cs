/*
 * Edits an object's size per axis in the user's measurement unit. Initialize shows an input only
 * for each axis allowed by the flags and converts current, min and max values into that unit. When
 * editing ends, the new value goes into a shared vector, and the whole vector is reported
 * converted back. ResetControl removes those listeners so a later Initialize does not add a second
 * set.
 */
using IxvoNo;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.ExtendedComponents;
using BelnoMex.Common;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class Dimensions : Base
    {
        public Text subtitle;

        public GameObject inputXroot, inputYroot, inputZroot;

        public NumericInputField inputX;
        public NumericInputField inputY;
        public NumericInputField inputZ;

        public Text inputXUnitSymbol;
        public Text inputYUnitSymbol;
        public Text inputZUnitSymbol;

        public Text inputXLabel;
        public Text inputYLabel;
        public Text inputZLabel;

        protected override Text MainTextLabel { get { return subtitle; } }

        public void Initialize(Vector3 currentDimensions, Vector3 minDimensions, Vector3 maxDimensions, AxisUsed axisCanBeChanged, Guid currentMeasureUnitId, Action<Vector3> onDimensionsChanged)
        {
            // Bit tests on the AxisUsed flags; hidden axes get no limits, value or listener.
            bool axisXUsed = (axisCanBeChanged & AxisUsed.X) != 0;
            bool axisYUsed = (axisCanBeChanged & AxisUsed.Y) != 0;
            bool axisZUsed = (axisCanBeChanged & AxisUsed.Z) != 0;

            inputXroot.SetActive(axisXUsed);
            inputYroot.SetActive(axisYUsed);
            inputZroot.SetActive(axisZUsed);

            // X is labelled length, Y width and Z height.
            Localize(inputXLabel, Keys.General.Length);
            Localize(inputYLabel, Keys.General.Width);
            Localize(inputZLabel, Keys.General.Height);

            MeasurementUnits measureUnit = MeasurementUnitsExtensions.FromGuid(currentMeasureUnitId);
            string unitSymbol = measureUnit.GetSymbol();
            // Dividing by the unit length converts to the display unit, and the listeners multiply
            // back. Example: unit length 0.01 turns 2 into 200, and entering 150 reports 1.5.
            currentDimensions /= measureUnit.GetUnitLength();
            minDimensions /= measureUnit.GetUnitLength();
            maxDimensions /= measureUnit.GetUnitLength();

            if (axisXUsed)
            {
                inputX.minValue = minDimensions.x;
                inputX.maxValue = maxDimensions.x;
                inputX.SetValue(currentDimensions.x);
                inputXUnitSymbol.text = unitSymbol;

                // All three closures capture currentDimensions as one variable, so an edit on X is
                // kept when Y is later edited, and each report carries the latest value of every
                // axis.
                inputX.onEndEditAsNumeric.AddListener((float newX) =>
                {
                    currentDimensions.x = newX;

                    onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                });
            }

            if (axisYUsed)
            {
                inputY.minValue = minDimensions.y;
                inputY.maxValue = maxDimensions.y;
                inputY.SetValue(currentDimensions.y);
                inputYUnitSymbol.text = unitSymbol;

                inputY.onEndEditAsNumeric.AddListener((float newY) =>
                {
                    currentDimensions.y = newY;

                    onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                });
            }

            if (axisZUsed)
            {
                inputZ.minValue = minDimensions.z;
                inputZ.maxValue = maxDimensions.z;
                inputZ.SetValue(currentDimensions.z);
                inputZUnitSymbol.text = unitSymbol;

                inputZ.onEndEditAsNumeric.AddListener((float newZ) =>
                {
                    currentDimensions.z = newZ;

                    onDimensionsChanged(measureUnit.GetUnitLength() * currentDimensions);
                });
            }
        }

        public override void ResetControl()
        {
            ClearListeners(inputX);
            ClearListeners(inputY);
            ClearListeners(inputZ);
        }

        private void ClearListeners(NumericInputField input)
        {
            input.onEndEditAsNumeric.RemoveAllListeners();
        }
    }
}
