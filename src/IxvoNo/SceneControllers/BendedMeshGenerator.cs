/*
 * computes the shape of a panel bent into an arc and writes it into meshes and transforms. Every
 * public method samples PointOnArc at t from 0 to 1, so for the same mode, length and bend, the
 * panel mesh, both tubes, the edge markers and the strips all follow one curve. The panel and
 * tubes are rebuilt from Segments steps on each call; the edges and strips only get a position and
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// panels of a given length bent into a circular arc about the vertical (bend = the arc's whole angle in degrees, its sign the side
	/// it bends to), their edge tubes, and the places of the parts that follow the arc
	/// </summary>
	public static class BendedMeshGenerator
	{
		public enum BendMode
		{
			/// <summary>the panel's middle stays at the origin</summary>
			Centered,
			/// <summary>the panel's left end stays at the origin</summary>
			FromLeftEdge
		}

		/// <summary>
		/// gives 33 sample columns along the length and 8 vertices around each tube ring.
		/// </summary>
		private const int Segments = 32;
		private const int TubeSides = 8;

		/// <summary>
		/// the point at t (0 = left end, 1 = right end) of the panel's base line, and the angle (degrees about Y) of its tangent there
		/// </summary>
		private static Vector3 PointOnArc(BendMode mode, float length, float bend, float t, out float angle)
		{
			// s is the arc length from the fixed point: in Centered mode with length 3, t = 0
			// gives -1.5 and t = 1 gives 1.5.
			float s = mode == BendMode.Centered ? (t - 0.5f) * length : t * length;
			float theta = bend * Mathf.Deg2Rad;
			// a near-zero bend or a non-positive length gives a straight line along X, which also
			// avoids dividing by a tiny angle.
			if (Mathf.Abs(theta) < 1e-4f || length <= 0)
			{
				angle = 0;
				return new Vector3(s, 0, 0);
			}
			// the radius carries the bend's sign, so a negative bend curls the panel toward -Z.
			// Example: length 3, bend 90, Centered, t = 1 gives radius ≈ 1.91, phi ≈ 0.785, point
			// ≈ (1.35, 0, 0.56) and angle -45.
			float radius = length / theta;
			float phi = s / radius;
			angle = -phi * Mathf.Rad2Deg;
			return new Vector3(radius * Mathf.Sin(phi), 0, radius * (1 - Mathf.Cos(phi)));
		}

		private static Vector3 NormalAt(float angle)
		{
			// at angle 0 the face looks toward -Z.
			return Quaternion.Euler(0, angle, 0) * Vector3.back;
		}

		public static void UpdateBendedMesh(BendMode mode, MeshFilter meshFilter, float height1, float height2, float length, float bend)
		{
			if (meshFilter == null)
				return;
			var vertices = new List<Vector3>();
			var normals = new List<Vector3>();
			var uv = new List<Vector2>();
			var triangles = new List<int>();
			// each column adds two vertices, bottom then top; the top's height runs from height1
			// at the left end to height2 at the right.
			for (int i = 0; i <= Segments; i++)
			{
				float t = (float)i / Segments;
				Vector3 p = PointOnArc(mode, length, bend, t, out float angle);
				float height = Mathf.Lerp(height1, height2, t);
				Vector3 normal = NormalAt(angle);
				vertices.Add(p);
				vertices.Add(p + Vector3.up * height);
				normals.Add(normal);
				normals.Add(normal);
				uv.Add(new Vector2(t, 0));
				uv.Add(new Vector2(t, 1));
				if (i > 0)
				{
					// b is the column's bottom vertex; the two triangles join it and its top to
					// the previous column's pair.
					int b = 2 * i;
					triangles.AddRange(new[] { b - 2, b - 1, b + 1, b - 2, b + 1, b });
				}
			}
			// the mesh is cleared before the new arrays go in, so old triangles never index past a
			// shorter vertex list.
			Mesh mesh = meshFilter.mesh ?? new Mesh();
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.normals = normals.ToArray();
			mesh.uv = uv.ToArray();
			mesh.triangles = triangles.ToArray();
			meshFilter.mesh = mesh;
		}

		public static void UpdateTubesMesh(BendMode mode, MeshFilter topTube, MeshFilter bottomTube, float height1, float height2, float length, float bend, float radius)
		{
			if (bottomTube != null)
			{
				// each old mesh is destroyed before its new one is assigned, so repeated calls
				// don't pile up meshes; the bottom tube runs along the base.
				Object.Destroy(bottomTube.mesh);
				bottomTube.mesh = TubeMesh(mode, length, bend, radius, t => 0f);
			}
			if (topTube != null)
			{
				Object.Destroy(topTube.mesh);
				topTube.mesh = TubeMesh(mode, length, bend, radius, t => Mathf.Lerp(height1, height2, t));
			}
		}

		private static Mesh TubeMesh(BendMode mode, float length, float bend, float radius, System.Func<float, float> heightAt)
		{
			var vertices = new List<Vector3>();
			var normals = new List<Vector3>();
			var triangles = new List<int>();
			for (int i = 0; i <= Segments; i++)
			{
				float t = (float)i / Segments;
				Vector3 center = PointOnArc(mode, length, bend, t, out float angle) + Vector3.up * heightAt(t);
				Quaternion frame = Quaternion.Euler(0, angle, 0);
				for (int j = 0; j < TubeSides; j++)
				{
					float a = 2 * Mathf.PI * j / TubeSides;
					// each ring lies in the plane across the tangent, and its sides are spread
					// around the Y and -Z directions of that local frame.
					Vector3 normal = frame * new Vector3(0, Mathf.Sin(a), -Mathf.Cos(a));
					vertices.Add(center + normal * radius);
					normals.Add(normal);
					if (i > 0)
					{
						int current = i * TubeSides + j;
						// the modulo closes the ring by joining the last side to the first.
						int next = i * TubeSides + (j + 1) % TubeSides;
						triangles.AddRange(new[] { current - TubeSides, current, next, current - TubeSides, next, next - TubeSides });
					}
				}
			}
			// tube meshes get no UVs.
			return new Mesh { vertices = vertices.ToArray(), normals = normals.ToArray(), triangles = triangles.ToArray() };
		}

		public static void SetEdgesTransform(BendMode mode, float length, float bend, Transform leftEdge, Transform rightEdge)
		{
			Place(leftEdge, PointOnArc(mode, length, bend, 0, out float leftAngle), leftAngle);
			Place(rightEdge, PointOnArc(mode, length, bend, 1, out float rightAngle), rightAngle);
		}

		public static void SetStripElements(BendMode mode, float length, float bend, Transform[] strips, float stripHeight, float deepOffset)
		{
			if (strips == null)
				return;
			for (int i = 0; i < strips.Length; i++)
			{
				// strips sit in the middle of equal slices, so three strips fall at t = 1/6, 1/2
				// and 5/6; each is raised by stripHeight and pushed against the face normal by
				// deepOffset.
				Vector3 p = PointOnArc(mode, length, bend, (i + 0.5f) / strips.Length, out float angle);
				Place(strips[i], p + Vector3.up * stripHeight - NormalAt(angle) * deepOffset, angle);
			}
		}

		private static void Place(Transform target, Vector3 localPosition, float angle)
		{
			if (target == null)
				return;
			target.localPosition = localPosition;
			target.localRotation = Quaternion.Euler(0, angle, 0);
		}
	}
}
