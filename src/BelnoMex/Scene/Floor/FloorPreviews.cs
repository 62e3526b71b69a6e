/*
 * Maps floor ids to preview sprites. The lookup is linear and returns the first match, or null.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace BelnoMex.Scene.Floor
{
    public class FloorPreviews : ScriptableObject
    {
        /// <summary>
        /// FormerlySerializedAs keeps data that was saved under the old field name.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("floorMaterials")]
        private FloorPreview[] floorMaterialPreviews;

        public Sprite Get(string id)
        {
            foreach(var m in floorMaterialPreviews)
            {
                if (m.floorId == id) return m.previewSprite;
            }
            return null;
        }

        [System.Serializable]
        private struct FloorPreview
        {
            public string floorId;
            public Sprite previewSprite;
        }

    }
}
