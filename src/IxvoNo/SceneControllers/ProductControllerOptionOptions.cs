/*
 * Shows only one of several variant objects and stores its name key as the value. SetValue turns
 * the text into a key and goes through ValueTextKey. That setter looks the key up among Options,
 * falls back to the first option when nothing matches, records the chosen option's own key and
 * activates only its target. GetListOfItems lists each option's key for a selector.
 */
using System;
using System.Collections.Generic;
using BelnoMex.UI.Data;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// picks one of several variants of a part (each a game object, only the chosen one shown); the value is its name key
	/// </summary>
	public class ProductControllerOptionOptions : ProductControllerOptionBase
	{
		[Serializable]
		public class Option
		{
			public LocalizationKeyKeeper NameKey;
			public GameObject Target;
		}

		public LocalizationKeyKeeper NameKey;
		public Option[] Options = new Option[0];

		private LocalizationKeyKeeper valueTextKey;

		public LocalizationKeyKeeper ValueTextKey
		{
			get { return valueTextKey; }
			set
			{
				// An unknown key still selects Options[0], so the stored key becomes the first
				// option's key; only with no options at all is the given key kept.
				var chosen = Find(value?.GetLocalizationKey()) ?? (Options.Length > 0 ? Options[0] : null);
				valueTextKey = chosen != null ? chosen.NameKey : value;
				foreach (var option in Options)
					if (option.Target)
						option.Target.SetActive(option == chosen);
			}
		}

		public List<OptionSelectorEntry> GetListOfItems()
		{
			var items = new List<OptionSelectorEntry>();
			foreach (var option in Options)
				items.Add(new OptionSelectorEntry { optionId = option.NameKey?.GetLocalizationKey(), nameKey = option.NameKey });
			return items;
		}

		private Option Find(string key)
		{
			return string.IsNullOrEmpty(key) ? null : Array.Find(Options, x => x.NameKey != null && x.NameKey.GetLocalizationKey() == key);
		}

		protected override string GetValue()
		{
			return valueTextKey?.GetLocalizationKey();
		}

		protected override void SetValue(string newValue)
		{
			ValueTextKey = string.IsNullOrEmpty(newValue) ? null : new LocalizationKeyKeeper(newValue);
		}
	}
}
