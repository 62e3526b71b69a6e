/*
 * Stores floor settings (enabled, material id, size, artboard) and connects a material selector in
 * the UI to the scene's floor material switcher. Awake sets the size to the configured default
 * document dimensions, enables the floor, and makes sure a FloorMaterialsOnDemand component exists
 * to supply selector items. When a selector is bound, it gets its item list and, once the scene's
 * switcher has a value, shows that value; after that, each selection stores the chosen id and
 * applies the matching FloorMaterials entry to the switcher.
 */
using IxvoNo;
using UnityEngine;
using IxvoNo.uGUIForms;
using UnityExtensions.NodeSystem;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.DTS.Localization;
using BelnoMex.UI.Data;
using BelnoMex.Common;
using IxvoNo.SceneControllers;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.WindowParts.Width270;

namespace BelnoMex.Scene.Floor
{
    public class Controller : MonoBehaviour
    {
        /// <summary>
        /// The setters below only store values; nothing in this class reacts to them.
        /// </summary>
        private bool floorEnabled;
        private string floorMaterial;
        private Vector3 floorSize;
        private string floorArtboard;
        /// <summary>
        /// Loaded from the FloorMaterials asset on the first request, then cached.
        /// </summary>
        private Material floorShadowMaterial;
        private FloorMaterialsOnDemand floorMaterialsOnDemand;
        /// <summary>
        /// The selector bound most recently; it is reset to null when that selector is released.
        /// </summary>
        private IUXManipulator<OptionSelectorEntry> currentFloorMaterialSelector;

        private void Awake()
        {
            SetFloorSize(Core_old.GetConfiguration().GetDefaultDocumentDimensions());
            SetFloorEnabled(true);
            this.floorMaterialsOnDemand = GetComponent<FloorMaterialsOnDemand>();
            // Reuses a FloorMaterialsOnDemand already on this GameObject, or adds one.
            if (this.floorMaterialsOnDemand == null) this.floorMaterialsOnDemand = gameObject.AddComponent<FloorMaterialsOnDemand>();
        }

        public bool GetFloorEnabled()
        {
            return floorEnabled;
        }

        public void SetFloorEnabled(bool newFloorEnabled)
        {
            this.floorEnabled = newFloorEnabled;
        }

        public string GetFloorMaterial()
        {
            return floorMaterial;
        }

        public void SetFloorMaterial(string newFloorMaterial)
        {
            this.floorMaterial = newFloorMaterial;
        }

        public Vector3 GetFloorSize()
        {
            return floorSize;
        }

        public void SetFloorSize(Vector3 newFloorSize)
        {
            this.floorSize = newFloorSize;
        }

        public string GetFloorArtboard()
        {
            return floorArtboard;
        }

        public void SetFloorArtboard(string newFloorArtboard)
        {
            this.floorArtboard = newFloorArtboard;
        }

        public Material GetFloorShadowMaterial()
        {
            // The lookup and the Resources.UnloadUnusedAssets call happen only while no material
            // is cached.
            if (this.floorShadowMaterial == null)
            {
                this.floorShadowMaterial = IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>().GetShadowMaterial();
                Resources.UnloadUnusedAssets();
            }

            return this.floorShadowMaterial;
        }

        public void SetFloorMaterialSelector(MaterialSelector optionSelector)
        {
            // The items come from the component set in Awake, so this must run after Awake.
            optionSelector.SetItems(floorMaterialsOnDemand);
            // The selector's value is set only after the switcher has a value. Its optionId is the
            // switcher's localization key, while ApplyTo later matches entries by floorId.
            NodesController.GetExistingNode<SceneController>().OnSceneFloorMaterialSelectorNeeded(delegate(ProductControllerOptionMaterialSwitcher selector)
            {
                selector.ExecuteWhenValueSetted(delegate
                {
                    optionSelector.SetValue(new OptionSelectorEntry()
                    {
                        optionId = selector.ValueTextKey.GetLocalizationKey(),
                        nameKey = selector.ValueTextKey
                    });
                });
            });
            optionSelector.SetManipulatorName(LocalizationKey.FloorColor);
            Subscribe(optionSelector);    
        }

        private void Subscribe(IUXManipulator<OptionSelectorEntry> materialSelector)
        {
            materialSelector.OnValueChange += MaterialSelectorValueChange;
            materialSelector.OnManipulatorRelease += Unsubscribe;
            currentFloorMaterialSelector = materialSelector;
        }

        private void Unsubscribe(IUXManipulator<OptionSelectorEntry> materialSelector)
        {
            materialSelector.OnValueChange -= MaterialSelectorValueChange;
            materialSelector.OnManipulatorRelease -= Unsubscribe;
            // Clears the field only if this selector is still the current one, so a newer binding
            // survives the release of an older selector.
            if (currentFloorMaterialSelector == materialSelector)
            {
                currentFloorMaterialSelector = null;
            }
        }

        /// <summary>
        /// Every change is applied, intermediate or final. The id is stored at once, and the
        /// material is applied to the switcher once the switcher reports a value.
        /// </summary>
        private void MaterialSelectorValueChange(OptionSelectorEntry newValue, bool isFinalValue)
        {
            SetFloorMaterial(newValue.optionId);
            NodesController.GetExistingNode<SceneController>().OnSceneFloorMaterialSelectorNeeded(delegate (ProductControllerOptionMaterialSwitcher selector) {
                selector.ExecuteWhenValueSetted(delegate {
                    IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>().ApplyTo(newValue, selector);
                });
            });
        }
    }
}
