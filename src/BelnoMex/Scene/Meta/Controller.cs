/*
 * Holds the document's measurement unit. Awake sets it from the configured default without
 * refreshing the UI. SetMeasurementUnit and SetMeasurementUnitId apply the unit, refresh the
 * scene's document options and any open options menu, and then update the bound switcher. Switcher
 * changes apply the unit every time but refresh the UI only for a final value.
 */
using UnityExtensions.NodeSystem;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.NodeSystem.Nodes;
using BelnoMex.Common;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using System;
using UnityEngine;
using IxvoNo;

namespace BelnoMex.Scene.Meta
{
	public class Controller : MonoBehaviour
	{
		private MeasurementUnits measurementUnit;
		private IUXManipulator<MeasurementUnits> currentMeasurementUnitSwitcher;
		
		private void Awake()
		{
			MeasurementUnitType defaultMeasurementUnit = Core_old.GetConfiguration().GetDefaultMeasurementUnit();
			// Only Meters and Feet are mapped; any other configured value leaves the field at its
			// default enum value.
			switch (defaultMeasurementUnit)
			{
				case MeasurementUnitType.Meters:
					// No UI refresh is done during Awake.
					ApplyMeasurementUnit(MeasurementUnits.Meters, notifyUI: false);
					return;
				case MeasurementUnitType.Feet:
					ApplyMeasurementUnit(MeasurementUnits.Feet, notifyUI: false);
					return;
			}
		}

        public MeasurementUnits GetMeasurementUnit()
		{
			return measurementUnit;
		}

		/// <summary>
		/// Returns the unit as a Guid through ToGuid; SetMeasurementUnitId converts back with
		/// FromGuid.
		/// </summary>
		public Guid GetMeasurementUnitId()
        {
			return measurementUnit.ToGuid();
        }

		public float GetMeasurementUnitLength()
		{
			return measurementUnit.GetUnitLength();
		}

        public void SetMeasurementUnitId(Guid unitId)
        {
			SetMeasurementUnit(unitId.FromGuid());
        }

        public void SetMeasurementUnit(MeasurementUnits unit)
		{
			ApplyMeasurementUnit(unit, notifyUI: true);
			// The switcher is updated after the UI refresh has already run.
			if (currentMeasurementUnitSwitcher != null)
			{
				currentMeasurementUnitSwitcher.SetValue(unit);
			}
		}

		private void ApplyMeasurementUnit(MeasurementUnits unit, bool notifyUI)
		{
			this.measurementUnit = unit;
			if (notifyUI) NotifyUI();
		}

		private static void NotifyUI()
		{
			NodesController.GetExistingNode<SceneController>().UpdateDocumentOptions();
			// Refreshes the options menu only if that form currently exists.
			NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.UI>().ExecuteOnFormIfExists(delegate(IxvoNo.uGUIForms.OptionsMenu form)
			{
				form.RefreshMenuOptions();
			});
		}

		public void SetMeasurementUnitControl(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
		{
			measurementUnitSwitcher.SetManipulatorName(LocalizationKey.MeasurementUnit);
			measurementUnitSwitcher.SetValue(measurementUnit);
			Subscribe(measurementUnitSwitcher);
		}

		private void Subscribe(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
		{
			measurementUnitSwitcher.OnValueChange += MeasurementUnitSwitcherValueChange;
			measurementUnitSwitcher.OnManipulatorRelease += Unsubscribe;
			currentMeasurementUnitSwitcher = measurementUnitSwitcher;
		}

		private void Unsubscribe(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
		{
			measurementUnitSwitcher.OnValueChange -= MeasurementUnitSwitcherValueChange;
			measurementUnitSwitcher.OnManipulatorRelease -= Unsubscribe;
			if (currentMeasurementUnitSwitcher == measurementUnitSwitcher)
			{
				currentMeasurementUnitSwitcher = null;
			}
		}

		/// <summary>
		/// isFinalValue is passed as notifyUI, so intermediate values change the unit silently and
		/// the final value triggers the refresh.
		/// </summary>
		private void MeasurementUnitSwitcherValueChange(MeasurementUnits newValue, bool isFinalValue)
		{
			ApplyMeasurementUnit(newValue, isFinalValue);
		}
    }
}
