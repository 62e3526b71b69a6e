/*
 * Declares an empty abstract MonoBehaviour type with no members of its own.
 */
using UnityEngine;

namespace BelnoMex.UI
{
    public abstract class Base : MonoBehaviour
    {
    }
}
