/*
 * A serialized asset that lists the floor materials, each with an id, a localized name key, a
 * material and a reflection flag, together with a shadow material and a default id. It exposes the
 * list as selector entries, applies one entry to a material switcher by id, or loads the whole
 * list into a switcher as its options.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.SceneControllers;
using BelnoMex.UI.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace BelnoMex.Scene.Floor
{
    public class FloorMaterials : ScriptableObject
    {
        [SerializeField]
        private FloorMaterial[] floorMaterials;
        [SerializeField]
        private Material shadowMaterial;
        [SerializeField]
        private string defaultFloorMaterialId;

        public Material GetShadowMaterial()
        {
            return this.shadowMaterial;
        }

        public IEnumerable<OptionSelectorEntry> GetFloorMaterials()
        {
            // A lazy iterator: each enumeration walks the array again and creates new entries.
            foreach(FloorMaterial m in this.floorMaterials)
            {
                yield return new OptionSelectorEntry
                {
                    optionId = m.floorId,
                    nameKey = m.nameKey
                };
            }
        }

        public void ApplyTo(OptionSelectorEntry newValue, ProductControllerOptionMaterialSwitcher selector)
        {
            // A linear search in which the first entry with a matching id wins, so any later
            // duplicates are never applied.
            foreach (FloorMaterial m in this.floorMaterials)
            {
                if (m.floorId == newValue.optionId)
                {
                    selector.Apply(newValue.nameKey, m.material, m.attachReflectionScript);
                    return;
                }
            }
            // When no id matches, only the switcher's text key is set and its material is left as
            // it was.
            selector.ValueTextKey = newValue.nameKey;
        }

        public void ApplyAllMaterialsTo(ProductControllerOptionMaterialSwitcher materialSelector)
        {
            List<ProductControllerOptionMaterialSwitcher.Option> materials = new List<ProductControllerOptionMaterialSwitcher.Option>();
            foreach (FloorMaterial floorMaterial in this.floorMaterials)
            {
                materials.Add(new ProductControllerOptionMaterialSwitcher.Option()
                {
                    AttachReflectionScript = floorMaterial.attachReflectionScript,
                    NameKey = floorMaterial.nameKey,
                    TargetMaterial = floorMaterial.material
                });
            }
            // The options keep the array order. The default id is wrapped as a localization key,
            // so it is treated as a name key rather than a floorId.
            materialSelector.Materials = materials.ToArray();
            materialSelector.DefaultMaterialKey = new LocalizationKeyKeeper(defaultFloorMaterialId);
        }

        /// <summary>
        /// Serialized by Unity as elements of the floorMaterials array.
        /// </summary>
        [System.Serializable]
        private struct FloorMaterial
        {
            public string floorId;
            public LocalizationKeyKeeper nameKey;
            public Material material;
            public bool attachReflectionScript;
        }
    }
}
