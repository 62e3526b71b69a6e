/*
 * Holds product layer names for normal and selected states and a selection shader.
 */
using UnityEngine;

namespace IxvoNo.Configuration
{
    public class SceneConfig : ScriptableObject
    {
        public string productLayerNormal;
        public string productLayerSelected;
        public Shader selectionShader;
    }
}
