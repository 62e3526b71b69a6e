using System.Collections.Generic;
using IxvoNo;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace BelnoMex
{
	public static partial class Core
	{
		/// <summary>
		/// the whole scene as a document revision: products, floor, measurement unit and sky, with the document's properties
		/// </summary>
		public static class SceneController
		{
			/// <summary>
			/// puts a revision into the scene; undo starts again from it
			/// </summary>
			public static IPromise LoadDocument(RevisionData data)
			{
				// the undo history is emptied and seeded only after loading finishes, so its
				// bottom state is the loaded document and nothing from the previous one.
				return Load(data).Done(() =>
				{
					UndoHistory.Clear();
					UndoHistory.RememberState();
				});
			}

			internal static IPromise Load(RevisionData data)
			{
				var loaded = new Deferred();
				data = data ?? new RevisionData();
				// a zero floor size marks a revision without a scene, such as an empty
				// RevisionData; it gets the configured default size, an enabled floor and the
				// current skybox brightness.
				bool hasScene = data.FloorSize != Vector3.zero;
				FloorController.SetFloorSize(hasScene ? data.FloorSize : Core_old.GetConfiguration().GetDefaultDocumentDimensions());
				FloorController.SetFloorEnabled(!hasScene || data.FloorEnabled);
				FloorController.SetFloorMaterial(data.FloorMaterial);
				FloorController.SetFloorArtboard(data.FloorArtboard);
				// an empty unit id keeps the current measurement unit.
				if (data.MeasurementUnitId != System.Guid.Empty)
					MetaController.SetMeasurementUnitId(data.MeasurementUnitId);
				if (hasScene)
					EnvironmentController.SetSkyboxBrightness(data.SkyboxBrightness);
				var products = data.Products ?? new List<ProductData>();
				// the returned promise settles only when the scene node reports that the products
				// are in place.
				NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.SceneController>().LoadDocument(products.ToArray(), () => loaded.Resolve());
				return loaded;
			}

			/// <summary>
			/// the scene as it is now, with the open document's name, description, parent revision, preview and time stamp
			/// </summary>
			public static RevisionData GetCurrent()
			{
				var scene = NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.SceneController>();
				var state = NodesController.GetExistingNode<StateNode>();
				var current = new RevisionData
				{
					Products = new List<ProductData>(scene.GetDocumentProductsAsCacheInputs()),
					FloorSize = FloorController.GetFloorSize(),
					FloorEnabled = FloorController.GetFloorEnabled(),
					FloorMaterial = FloorController.GetFloorMaterial(),
					FloorArtboard = FloorController.GetFloorArtboard(),
					MeasurementUnitId = MetaController.GetMeasurementUnitId(),
					SkyboxBrightness = EnvironmentController.GetSkyboxBrightness()
				};
				// without a state node the name, description, parent, preview and time stamp stay
				// at their defaults.
				if (state != null)
				{
					current.Name = state.Name;
					current.Description = state.Description;
					current.ParentRevisionId = state.ParentRevisionId;
					current.PreviewImageId = state.PreviewImageId;
					current.SaveTimeStampUTC = state.SaveTimeStampUTC;
				}
				return current;
			}
		}
	}
}
