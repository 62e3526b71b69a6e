/*
 * Form that holds an inspector-assigned list of controls and looks them up by type.
 */
using System.Collections.Generic;
using IxvoNo.RootInterfaces;
using IxvoNo.uGUIForms.Controls;

namespace IxvoNo.uGUIForms
{
	using UnityEngine;
	using IxvoNo.Attributes.LocalResources;
	using Common.Promises;
	using Data.Enums;
	using DTS.Enums;

	[ResourcesPath("UI/Forms/ControlsContainer")]
	public class ControlsContainer : Base
	{
		[SerializeField]
		List<uGUIForms.Controls.Base> controls;

		public override UILayers myUILayer => UILayers.None;

		public T GetControl<T>() where T : uGUIForms.Controls.Base
		{
			// This is a linear scan in list order: the first control of type T (or a subtype)
			// wins, and the result is null when none matches.
			for (int i = 0; i < controls.Count; i++)
			{
				if (controls[i] is T)
					return controls[i] as T;
			}

			return default(T);
		}
	}
}
