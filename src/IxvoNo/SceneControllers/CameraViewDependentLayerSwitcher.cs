using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// puts parts of a product on another layer while a projection shot is taken (e.g. hides a roof in the top view)
	/// </summary>
	public class CameraViewDependentLayerSwitcher : MonoBehaviour
	{
		public CameraShotType[] ShotTypes = new CameraShotType[0];
		public GameObject[] Targets = new GameObject[0];
		public int LayerDuringShot;

		/// <summary>
		/// Non-null only during a shot. This blocks a second start from overwriting the saved
		/// layers with LayerDuringShot.
		/// </summary>
		private int[] savedLayers;

		public void CameraShotStarted(CameraShotType projectionType)
		{
			if (savedLayers != null || System.Array.IndexOf(ShotTypes, projectionType) < 0)
				return;
			savedLayers = new int[Targets.Length];
			for (int i = 0; i < Targets.Length; i++)
			{
				// Missing targets are skipped at both start and completion.
				if (!Targets[i])
					continue;
				savedLayers[i] = Targets[i].layer;
				Targets[i].layer = LayerDuringShot;
			}
		}

		public void CameraShotCompleted()
		{
			if (savedLayers == null)
				return;
			// savedLayers is indexed by position, so Targets must keep its length and order until
			// the shot completes.
			for (int i = 0; i < Targets.Length; i++)
				if (Targets[i])
					Targets[i].layer = savedLayers[i];
			savedLayers = null;
		}
	}
}
