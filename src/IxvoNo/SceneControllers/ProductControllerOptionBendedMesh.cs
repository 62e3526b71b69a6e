/*
 * Drives a bent mesh from a single float option, serialized as that float. Setting BendValue
 * regenerates the mesh, moves the left and right edge transforms and repositions a row of strip
 * elements through BendedMeshGenerator. SetValue falls back to DefaultValue when the string does
 * not parse.
 */
namespace IxvoNo.SceneControllers
{
	using DTS;
	using DTS.Localization;
	using Utility;
	using UnityEngine;
	using DTS.Products;

	public class ProductControllerOptionBendedMesh : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public BendedMeshGenerator.BendMode BendMode;

		public float DefaultValue;
		public float MinValue = -10;
		public float MaxValue = 10;
		public float StepValue = 1;

		public float MeshHeight;
		public float MeshLength;
		public MeshFilter MeshFilterForBendedMesh;

		public Transform RightEdgeTransform;
		public Transform LeftEdgeTransform;

		public int StripElementsCount;
		public float StripElementHeight;
		public float StripElementDeepOffset;
		public Transform StripElement;

		/// <summary>
		/// Filled lazily by the BendValue setter.
		/// </summary>
		private Transform[] stripElements;

		private float bendValue;
		public float BendValue
		{
			get
			{
				return this.bendValue;
			}
			set
			{
				this.bendValue = value;
				BendedMeshGenerator.UpdateBendedMesh(this.BendMode, this.MeshFilterForBendedMesh, this.MeshHeight,
					this.MeshHeight, this.MeshLength, this.bendValue);
				BendedMeshGenerator.SetEdgesTransform(this.BendMode, this.MeshLength, this.bendValue,
					this.LeftEdgeTransform, this.RightEdgeTransform);

				// The first assignment clones the StripElement template StripElementsCount times
				// under its parent and destroys the template. Later assignments reuse those
				// clones.
				if (this.stripElements == null)
				{
					this.stripElements = new Transform[this.StripElementsCount];
					for (var i = 0; i < StripElementsCount; i++)
					{
						this.stripElements[i] = Instantiate(this.StripElement);
						this.stripElements[i].parent = this.StripElement.parent;
					}
					Destroy(this.StripElement.gameObject);
					this.StripElement = null;
				}
				BendedMeshGenerator.SetStripElements(this.BendMode, this.MeshLength, this.bendValue,
					this.stripElements, this.StripElementHeight, this.StripElementDeepOffset);
			}
		}

		protected override string GetValue()
		{
			return Serializator.FloatToString(this.BendValue);
		}

		protected override void SetValue(string newValue)
		{
			this.BendValue = Serializator.TryStringToFloat(newValue, out var value) ? value : this.DefaultValue;
		}
	}
}
