using IxvoNo.Common.Promises;

namespace IxvoNo.UI.Results
{
	public struct WelcomeScreenResult
	{		
		/// <summary>
		/// One promise per stage, each described by the comment below it.
		/// </summary>
		public IPromise OnInit;
		// initialized

		public IPromise OnShow;
		// animation started

		public IPromise OnAnimationCompleted;
		// animation completed

		public IPromise OnHide;
		// hiding completed
	}
}
