/*
 * Supplies floor selector items and thumbnails on demand. It loads the FloorMaterials and
 * FloorPreviews assets on first use and caches them.
 */
using IxvoNo;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoMex.Scene.Floor
{
    public class FloorMaterialsOnDemand : MonoBehaviour, ListOfItemsOnDemand<OptionSelectorEntry>
    {
        private FloorMaterials floorMaterials;
        private FloorPreviews floorPreviews;

        public IEnumerable<OptionSelectorEntry> GetItems()
        {
            if (floorMaterials == null)
            {
                floorMaterials = IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>();
            }
            return floorMaterials.GetFloorMaterials();
        }

        public Sprite GetThumbnail(OptionSelectorEntry item)
        {
            if (floorPreviews == null)
            {
                floorPreviews = IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorPreviews>();
            }
            // Returns null when no preview has this id.
            return floorPreviews.Get(item.optionId);
        }
    }
}
