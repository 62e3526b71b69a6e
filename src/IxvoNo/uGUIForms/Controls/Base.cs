/*
 * Base for controls whose main text is set through the SetLabel overloads, from a localization
 * key, a key keeper or a plain string; each overload does nothing when the subclass has no main
 * label. InstantiateControl clones a control prefab from the controls container under a parent and
 * keeps the prefab's scale.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.NodeSystem.Nodes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public abstract class Base : IxvoNo.UI.Controls.Base
	{
		public static StateNode stateController;

		protected abstract Text MainTextLabel { get; }

		public void SetLabel(LocalizationKey textKey, params object[] args)
		{
			if (MainTextLabel != null)
				Localize(MainTextLabel, textKey, args);
		}

		public void SetLabel(LocalizationKeyKeeper textKey, params object[] args)
		{
			if (MainTextLabel != null)
				Localize(MainTextLabel, textKey, args);
		}

		public void SetLabel(string text, params object[] args)
		{
			if (MainTextLabel == null)
				return;
			// A null text shows as empty, and args are passed on only when there are some.
			if (args == null || args.Length == 0)
				SetCustomText(MainTextLabel, text ?? string.Empty);
			else
				SetCustomText(MainTextLabel, text ?? string.Empty, args);
		}

		public void SetLabelEmpty()
		{
			if (MainTextLabel != null)
				SetCustomText(MainTextLabel, string.Empty);
		}

		protected T InstantiateControl<T>(Transform parent) where T : Base
		{
			var prefab = Root.Root.LocalResources.GetPrefab<ControlsContainer>().GetControl<T>();
			var instance = Instantiate(prefab);
			instance.transform.SetParent(parent, false);
			instance.transform.localScale = prefab.transform.localScale;
			return instance;
		}
	}
}
