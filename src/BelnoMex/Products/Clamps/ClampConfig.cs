/*
 * Configuration asset listing clamp setups. Each setup has maximum horizontal and vertical snap
 * distances, clamp prefabs for parallel and intersecting joints, and a parallel clamp count per
 * side.
 */
using UnityEngine;

namespace BelnoMex.Products.Clamps
{
    public class ClampConfig : ScriptableObject
    {
        public ClampSetup[] ClampSetups;

        [System.Serializable]
        public struct ClampSetup
        {
            public float maxDistanceBetweenSnapsHorizontal;
            public float maxDistanceBetweenSnapsVertical;
            public Clamp parallelClamp;
            public Clamp intersectionClamp;
            public int parallelClampsCountPerSide;
        }
    }
} 
