/*
 * Carries one callback that a button handler calls when it is done; both methods invoke it, and do
 * nothing when it is null.
 */
using System;

namespace IxvoNo.Utility
{
	public struct ButtonProcessResultCallbacks
	{
		private readonly Action onProcessed;

		public ButtonProcessResultCallbacks(Action onProcessed)
		{
			this.onProcessed = onProcessed;
		}

		public void ProcessedAndReturnToThisForm()
		{
			onProcessed?.Invoke();
		}

		public void ProcessedAndOpenAnotherForm()
		{
			onProcessed?.Invoke();
		}
	}
}
