/*
 * Drives a bent mesh with top and bottom tubes from an option whose value packs three floats into
 * one Vector3: bend, first height and second height. UpdateMesh regenerates the bent mesh and both
 * tube meshes from those three values and places the edge transforms. Both the BendValue setter
 * and SetValue end in UpdateMesh.
 */
using System;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Utility;
using Object = UnityEngine.Object;
using IxvoNo.DTS.Products;

namespace IxvoNo.SceneControllers
{
	public class ProductControllerOptionBendedMeshWithTubes : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public BendedMeshGenerator.BendMode BendMode;

		public float DefaultValue;
		public float MinValue = -10;
		public float MaxValue = 10;
		public float StepValue = 1;

		public float MeshHeightDefault1;
		public float MeshHeightMax1;
		public float MeshHeightDefault2;
		public float MeshHeightMax2;
		public float MeshLength;
		public float TubeRadius;
		public MeshFilter MeshFilterForBendedMesh;
		public MeshFilter MeshFilterForBottomTubeMesh;
		public MeshFilter MeshFilterForTopTubeMesh;
		
		public Transform RightEdgeTransform;
		public Transform LeftEdgeTransform;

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
				this.UpdateMesh();
			}
		}

		/// <summary>
		/// Set only by SetValue; a change to BendValue reuses the current heights.
		/// </summary>
		private float meshHeight1;
		private float meshHeight2;

		private void UpdateMesh()
		{
			BendedMeshGenerator.UpdateBendedMesh(this.BendMode, this.MeshFilterForBendedMesh, this.meshHeight1,
				this.meshHeight2, this.MeshLength, this.bendValue);
			BendedMeshGenerator.UpdateTubesMesh(this.BendMode, this.MeshFilterForTopTubeMesh, 
				this.MeshFilterForBottomTubeMesh, this.meshHeight1, this.meshHeight2, this.MeshLength, 
				this.bendValue,
				this.TubeRadius);
			BendedMeshGenerator.SetEdgesTransform(this.BendMode, this.MeshLength, this.bendValue,
				this.LeftEdgeTransform, this.RightEdgeTransform);
		}

		protected override string GetValue()
		{
			// Example: a bend of 2 with heights 1.5 and 3 is stored as the vector (2, 1.5, 3).
			return Serializator.Vector3ToString(new Vector3(this.bendValue, this.meshHeight1, this.meshHeight2));
		}

		protected override void SetValue(string newValue)
		{
			if (Serializator.TryStringToVector3(newValue, out var vector3))
			{
				this.bendValue = vector3.x;
				this.meshHeight1 = vector3.y;
				this.meshHeight2 = vector3.z;
			}
			else
			{
				// A value that does not parse resets all three values to their defaults, not just
				// the bend.
				this.bendValue = this.DefaultValue;
				this.meshHeight1 = this.MeshHeightDefault1;
				this.meshHeight2 = this.MeshHeightDefault2;
			}

			this.UpdateMesh();
		}
	}

}
