/*
 * Fills a UI image each frame with the share of a configured megabyte budget used by the Mono heap
 * plus total reserved memory, and tints it from a gradient at that same fraction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

namespace IxvoNo.Helpers.SystemResources
{
	public class MemoryAllocationIndicator : MonoBehaviour
	{
		[SerializeField]
		private int maxMegabytes = 0;
		[SerializeField]
		private Image fillImage = null;
		[SerializeField]
		private Gradient gradient = null;

		private float normalizer;

		private void Awake()
		{
			// A 512 MB budget gives a normalizer of 1/536870912, so 256 MB in use shows as 0.5.
			normalizer = 1.0f / (maxMegabytes * 1024f * 1024f);
		}

		private void Update()
		{
			float normalizedValue = normalizer * (
					Profiler.GetMonoHeapSizeLong() +
					Profiler.GetTotalReservedMemoryLong()
				);
			fillImage.fillAmount = normalizedValue;
			fillImage.color = gradient.Evaluate(normalizedValue);
		}
	}
}
