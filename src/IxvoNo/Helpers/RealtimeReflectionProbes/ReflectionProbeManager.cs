/*
 * Renders every active reflection probe in the scene one at a time and resolves the returned
 * promise after the last one finishes. The probe list is taken when WaitForProbes is called, so
 * probes added later are not waited for.
 */
using System.Collections;
using IxvoNo.Common.Promises;
using UnityEngine;

namespace IxvoNo.Helpers.RealtimeReflectionProbes
{
	public class ReflectionProbeManager : MonoBehaviour
	{
		public IPromise WaitForProbes()
		{
			var probes = FindObjectsOfType<ReflectionProbe>();
			var deferred = new Deferred();
			StartCoroutine(WaitForAllProbes(probes, deferred));

			return deferred;
		}

		private IEnumerator WaitForAllProbes(ReflectionProbe[] probesWeWaitngFor, Deferred finallyResolve)
		{
			Debug.Log("rendering all probes started... time:" + Time.realtimeSinceStartup);
			for (int i = 0; i < probesWeWaitngFor.Length; i++)
			{
				var probe = probesWeWaitngFor[i];
				var renderId = probe.RenderProbe();
				// Polls once per frame until this probe's render is done, and only then starts the
				// next; with no probes the loop is skipped and the promise resolves at once.
				while (!probe.IsFinishedRendering(renderId))
					yield return null;
			}

			Debug.Log("rendering all probes completed... time:" + Time.realtimeSinceStartup);

			finallyResolve.Resolve();
		}
	}
}
