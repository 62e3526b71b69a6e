/*
 * Hands out one controller of each of five kinds, found among the loaded objects or else added to
 * a single holder object that is kept across scene loads.
 */
using UnityEngine;

namespace BelnoMex
{
	/// <summary>
	/// the scene-side locator: one controller of each kind, created on first use
	/// </summary>
	public static partial class Core
	{
		private static GameObject holder;
		private static Scene.Floor.Controller floorController;
		private static Scene.Meta.Controller metaController;
		private static Scene.Snapping.Controller snappingController;
		private static Scene.Environment.Controller environmentController;
		private static ReportSender.ImagesSender imagesSender;

		public static Scene.Floor.Controller FloorController => Get(ref floorController);
		public static Scene.Meta.Controller MetaController => Get(ref metaController);
		public static Scene.Snapping.Controller SnappingController => Get(ref snappingController);
		public static Scene.Environment.Controller EnvironmentController => Get(ref environmentController);
		public static ReportSender.ImagesSender ImagesSender => Get(ref imagesSender);

		private static T Get<T>(ref T controller) where T : Component
		{
			// Unity's bool conversion is false for a destroyed component, so a cached controller
			// that was destroyed is looked up again.
			if (controller)
				return controller;
			controller = Object.FindObjectOfType<T>();
			if (controller)
				return controller;
			// Every controller created here goes on this one shared holder.
			if (!holder)
			{
				holder = new GameObject(nameof(BelnoMex) + "." + nameof(Core));
				Object.DontDestroyOnLoad(holder);
			}
			return controller = holder.AddComponent<T>();
		}
	}
}
