/*
 * An empty PropertyAttribute that tags a serialized field and carries no data of its own.
 */
using UnityEngine;

namespace IxvoNo.Helpers
{
	public class LayerAttribute : PropertyAttribute { }
}
