/*
 * Exposes a single Switch command plus the alive check from Destroyable.
 */
using UnityEngine;

namespace IxvoNo
{
	public interface IUIController : Destroyable
	{		
        void Switch();
    }
}
