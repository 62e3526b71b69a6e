/*
 * Minimal form contract: something that can be shown.
 */
using UnityEngine;

namespace IxvoNo.Isolated.UI
{
	public interface IUIForm
	{
		void Show();
	}
}
