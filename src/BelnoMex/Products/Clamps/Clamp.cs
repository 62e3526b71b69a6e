using UnityEngine;

namespace BelnoMex.Products.Clamps
{
    /// <summary>
    /// Clamp for combining several elements. 
    /// </summary>
    public class Clamp : MonoBehaviour
    {
    }
}
