/*
 * Puts a chosen material into one slot of TargetRenderer and remembers the choice by its name key.
 * ValueTextKey and SetValue both look the key up among Materials. When it is found, they call
 * Apply, which records the key, swaps the slot and tells every ProductControllerOptionBannerMulti
 * below this object which slot changed. A key that matches no option is stored without touching
 * the renderer.
 */
using System;
using System.Collections.Generic;
using BelnoMex.UI.Data;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// picks one of several materials for one material slot of a renderer; the value is the chosen material's name key
	/// </summary>
	public class ProductControllerOptionMaterialSwitcher : ProductControllerOptionBase
	{
		[Serializable]
		public class Option
		{
			public bool AttachReflectionScript;
			public LocalizationKeyKeeper NameKey;
			public Material TargetMaterial;
		}

		public LocalizationKeyKeeper NameKey;
		public Renderer TargetRenderer;
		public int MaterialIndex;
		public Option[] Materials;
		public LocalizationKeyKeeper DefaultMaterialKey;

		private LocalizationKeyKeeper valueTextKey;

		public LocalizationKeyKeeper ValueTextKey
		{
			get { return valueTextKey; }
			set
			{
				// Unlike SetValue, this setter has no fallback to DefaultMaterialKey: an unknown
				// or null key is stored exactly as given.
				var option = Find(value?.GetLocalizationKey());
				if (option != null)
					Apply(option.NameKey, option.TargetMaterial, option.AttachReflectionScript);
				else
					valueTextKey = value;
			}
		}

		public List<OptionSelectorEntry> GetListOfItems()
		{
			var items = new List<OptionSelectorEntry>();
			if (Materials != null)
				foreach (var option in Materials)
					items.Add(new OptionSelectorEntry { optionId = option.NameKey?.GetLocalizationKey(), nameKey = option.NameKey });
			return items;
		}

		public void Apply(LocalizationKeyKeeper nameKey, Material material, bool attachReflectionScript)
		{
			valueTextKey = nameKey;
			if (TargetRenderer == null || material == null)
				return;
			// Renderer.materials hands back an array that has to be assigned back whole; changing
			// an element of it alone would not reach the renderer.
			var materials = TargetRenderer.materials;
			// An index outside the renderer's slots leaves the materials unchanged, but the key is
			// still recorded and the banners are still told.
			if (MaterialIndex >= 0 && MaterialIndex < materials.Length)
			{
				materials[MaterialIndex] = material;
				TargetRenderer.materials = materials;
			}
			// Passing true includes inactive children, so hidden banners also learn about the
			// change.
			foreach (var banner in GetComponentsInChildren<ProductControllerOptionBannerMulti>(true))
				banner.MaterialChanged(TargetRenderer, MaterialIndex);
		}

		private Option Find(string key)
		{
			if (Materials == null || string.IsNullOrEmpty(key))
				return null;
			return Array.Find(Materials, x => x.NameKey != null && x.NameKey.GetLocalizationKey() == key);
		}

		protected override string GetValue()
		{
			return valueTextKey?.GetLocalizationKey();
		}

		protected override void SetValue(string newValue)
		{
			// An unknown or empty key falls back to the option named by DefaultMaterialKey. If
			// that also fails, the raw text is kept, or DefaultMaterialKey itself when the text is
			// empty.
			var option = Find(newValue) ?? Find(DefaultMaterialKey?.GetLocalizationKey());
			if (option != null)
				Apply(option.NameKey, option.TargetMaterial, option.AttachReflectionScript);
			else
				valueTextKey = string.IsNullOrEmpty(newValue) ? DefaultMaterialKey : new LocalizationKeyKeeper(newValue);
		}
	}
}
