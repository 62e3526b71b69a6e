/*
 * Checks the app version asynchronously and can close the app to start an installer.
 */
using IxvoNo.Common.Promises;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
	public interface IApplicationUpdater
	{
		IPromise CheckThatMyAppVersionIsRecent();
		void CloseApplicationAndStartInstaller();		
	}
}
