using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Graphics
{
	/// <summary>
	/// combines the meshes of its active children into one mesh of its own (in its own space) and hides theirs
	/// </summary>
	[RequireComponent(typeof(MeshFilter))]
	public class MeshBaker : MonoBehaviour
	{
		public enum MirrorXMode
		{
			None,
			Legacy,
			Mirror
		}

		public MirrorXMode mirrorXMode;
		public bool recalculateUVX;
		public bool recalculateUVY;

		/// <summary>
		/// bakes the children as they stand now; root is the product they belong to
		/// </summary>
		public void Bake(Transform root)
		{
			var vertices = new List<Vector3>();
			var normals = new List<Vector3>();
			var uv = new List<Vector2>();
			var triangles = new List<int>();
			MeshFilter own = GetComponent<MeshFilter>();
			// This object's own filter is skipped, so a repeated Bake does not merge the last
			// result into itself. Inactive children are not returned.
			foreach (var source in GetComponentsInChildren<MeshFilter>())
			{
				if (source == own || source.sharedMesh == null)
					continue;
				Mesh mesh = source.sharedMesh;
				int offset = vertices.Count;
				Vector3[] sourceVertices = mesh.vertices;
				Vector3[] sourceNormals = mesh.normals;
				Vector2[] sourceUV = mesh.uv;
				for (int i = 0; i < sourceVertices.Length; i++)
				{
					// Child local goes to world and then to this baker's local, so the result
					// lines up with the children it hides.
					vertices.Add(transform.InverseTransformPoint(source.transform.TransformPoint(sourceVertices[i])));
					// Missing normals and UVs are padded with up and zero, so every array keeps
					// one entry per vertex.
					normals.Add(i < sourceNormals.Length ? transform.InverseTransformDirection(source.transform.TransformDirection(sourceNormals[i])) : Vector3.up);
					uv.Add(i < sourceUV.Length ? sourceUV[i] : Vector2.zero);
				}
				// Indices shift past the vertices already added: if the first mesh had 24
				// vertices, the second's index 0 becomes 24. All submeshes end up in one.
				foreach (int index in mesh.triangles)
					triangles.Add(index + offset);
				var renderer = source.GetComponent<Renderer>();
				if (renderer)
					renderer.enabled = false;
			}
			// 16-bit indices reach only 65535, so larger results switch to 32-bit.
			own.mesh = new Mesh { name = name, indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16, vertices = vertices.ToArray(), normals = normals.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
		}

		/// <summary>
		/// sets the second UV channel from each vertex (in this baker's space) and its first UV
		/// </summary>
		public void UpdateUV1(Func<Vector3, Vector2, Vector2> calculate)
		{
			// Reading mesh gives this filter its own instance, so the change stays on this baker's
			// mesh.
			Mesh mesh = GetComponent<MeshFilter>().mesh;
			Vector3[] vertices = mesh.vertices;
			Vector2[] uv = mesh.uv;
			var uv1 = new Vector2[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
				uv1[i] = calculate(vertices[i], i < uv.Length ? uv[i] : Vector2.zero);
			mesh.uv2 = uv1;
		}
	}
}
