/*
 * Plain value pair describing an image job: a transparency flag and a target resolution.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.ImageTools
{
    public struct ProcessTask
    {
        public bool withTransparency;
        public Vector2 targetResolution;
    }
}
