/*
 * Builds a grid of realtime reflection probes as children of this object on Awake, then re-renders
 * all of them from Update at a fixed interval. Each probe refreshes only when RenderProbes calls
 * it, so renderInterval alone sets how often reflections update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace IxvoNo.Helpers.RealtimeReflectionProbes
{
	public class ProbeController : MonoBehaviour
	{
		[Header("Positions")]
		[SerializeField]
		private BoundsInt bounds;
		[SerializeField]
		private float probeGridStep = 1f;

		[Header("Render settings")]
		[SerializeField]
		private float renderInterval;
		[SerializeField]
		private int resolution;
		[SerializeField]
		private float nearClipPlane;
		[SerializeField]
		private float farClipPlane;
		[SerializeField]
		private ReflectionProbeClearFlags clearFlags;
		[SerializeField]
		private LayerMask cullingMask;
		[SerializeField]
		private Color backgroundColor;
		[SerializeField]
		private bool boxProjection = false;
		[SerializeField]
		private float intensity;
		
		/// <summary>
		/// Holds every probe made by GenerateProbes, and RenderProbes walks this list.
		/// </summary>
		private readonly List<ReflectionProbe> probes = new List<ReflectionProbe>();
		/// <summary>
		/// Starts at zero, so the first Update renders all probes; a renderInterval of zero renders
		/// every frame.
		/// </summary>
		private float nextRenderTime;

		private void Awake()
		{
			GenerateProbes();
		}

		private void Update()
		{
			if (Time.time >= nextRenderTime)
			{
				RenderProbes();
				nextRenderTime = Time.time + renderInterval;
			}
		}

		/// <summary>
		/// Steps each axis from min to max inclusive, in the controller's local space; with bounds
		/// from 0 to 2 on every axis and a step of 1, each axis gets positions 0, 1 and 2, for 27
		/// probes.
		/// </summary>
		private void GenerateProbes()
		{
			for (float x = bounds.xMin; x <= bounds.xMax; x += probeGridStep)
			{
				for (float y = bounds.yMin; y <= bounds.yMax; y += probeGridStep)
				{
					for (float z = bounds.zMin; z <= bounds.zMax; z += probeGridStep)
					{
						GenerateProbe(new Vector3(x, y, z));
					}
				}
			}
		}

		private void GenerateProbe(Vector3 position)
		{
			var gameObject = new GameObject("ReflectionProbe");
			gameObject.transform.SetParent(transform);
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localPosition = position;
			
			var reflectionProbe = gameObject.AddComponent<ReflectionProbe>();
			reflectionProbe.mode = ReflectionProbeMode.Realtime;
			reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;
			// With scripted refresh and no time slicing, a probe draws only when RenderProbe is
			// called and renders all of its faces in that one call.
			reflectionProbe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
			reflectionProbe.nearClipPlane = nearClipPlane;
			reflectionProbe.farClipPlane = farClipPlane;
			reflectionProbe.clearFlags = clearFlags;
			reflectionProbe.cullingMask = cullingMask;
			reflectionProbe.resolution = resolution;
			reflectionProbe.center = Vector3.zero;
			// Each probe's volume is a fixed 10-unit box around it, whatever the grid step.
			reflectionProbe.size = new Vector3(10, 10, 10);
			reflectionProbe.backgroundColor = backgroundColor;
			reflectionProbe.boxProjection = boxProjection;
			reflectionProbe.intensity = intensity;
			probes.Add(reflectionProbe);
		}

		private void RenderProbes()
		{
			foreach (var probe in probes)
			{
				probe.RenderProbe();
			}
		}
	}
}
