using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Road geometry helpers: Hermite interpolation of control points, path point frames and road
/// strip meshes. Path point lists start and end with a guard point that gets no vertex.
/// </summary>
public static class TrackUtils
{
	/// <summary>
	/// Cubic Hermite curve from p0 (tangent m0) to p1 (tangent m1) at t in 0..1.
	/// </summary>
	public static Vector3 Hermite(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return (2f * t3 - 3f * t2 + 1f) * p0 + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * p1 + (t3 - t2) * m1;
	}

	/// <summary>
	/// Derivative of the Hermite curve at t.
	/// </summary>
	public static Vector3 HermiteDerivative(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float t)
	{
		float t2 = t * t;
		return (6f * t2 - 6f * t) * p0 + (3f * t2 - 4f * t + 1f) * m0 + (-6f * t2 + 6f * t) * p1 + (3f * t2 - 2f * t) * m1;
	}

	/// <summary>
	/// Sets the frame of a path point from its tangent and roll: the normal is the world up
	/// made square to the tangent, turned by the roll around it; left completes the frame.
	/// </summary>
	public static void SetFrame(PathPoint p, Vector3 tangent, float fRollAngle)
	{
		if (tangent.sqrMagnitude < 1e-8f)
			tangent = Vector3.forward;
		tangent.Normalize();
		Vector3 up = Vector3.up - Vector3.Dot(Vector3.up, tangent) * tangent;
		if (up.sqrMagnitude < 1e-6f)
			up = Vector3.back;
		up.Normalize();
		Vector3 normal = Quaternion.AngleAxis(fRollAngle, tangent) * up;
		Vector3 left = Vector3.Cross(tangent, normal).normalized;
		p.v3Tangent = tangent;
		p.v3Left = left;
		p.v3Normal = Vector3.Cross(left, tangent).normalized;
		p.fRollAngle = fRollAngle;
	}

	/// <summary>
	/// Fills strip nSubMeshIdx of nSubMeshCount strips across the road, left to right. Two
	/// vertices per inner path point: even on the strip's left edge, odd on its right edge.
	/// Normals are the road normal; uv1.y runs along the road (textureRepeatV over the strip),
	/// uv1.x across (textureRepeatU over the road); uv2 is the same in 0..1.
	/// </summary>
	public static void ComputeRoadVisualGeom(ref Vector3[] vertices, ref Vector3[] normals, ref Vector4[] tangents, ref Vector2[] uv1, ref Vector2[] uv2,
		IList<PathPoint> pathPoints, float textureRepeatU, float textureRepeatV, int nSubMeshIdx, int nSubMeshCount)
	{
		int nBaseCount = pathPoints.Count - 2;
		int nVerticesCount = 2 * nBaseCount;
		if (vertices == null || vertices.Length != nVerticesCount) vertices = new Vector3[nVerticesCount];
		if (normals == null || normals.Length != nVerticesCount) normals = new Vector3[nVerticesCount];
		if (tangents == null || tangents.Length != nVerticesCount) tangents = new Vector4[nVerticesCount];
		if (uv1 == null || uv1.Length != nVerticesCount) uv1 = new Vector2[nVerticesCount];
		if (uv2 == null || uv2.Length != nVerticesCount) uv2 = new Vector2[nVerticesCount];

		// Edges of the strip as fractions of the width, 0 at the left border.
		float fLeftEdge = (float)nSubMeshIdx / nSubMeshCount;
		float fRightEdge = (float)(nSubMeshIdx + 1) / nSubMeshCount;
		float fVStep = nBaseCount > 1 ? 1f / (nBaseCount - 1) : 0f;

		for (int i = 0; i < nBaseCount; ++i)
		{
			PathPoint p = pathPoints[i + 1];
			Vector3 v3LeftBorder = p.v3Position + 0.5f * p.fWidth * p.v3Left;
			Vector3 v3Across = -p.fWidth * p.v3Left;
			Vector4 tangent = new Vector4(-p.v3Left.x, -p.v3Left.y, -p.v3Left.z, 1f);

			vertices[2 * i] = v3LeftBorder + fLeftEdge * v3Across;
			vertices[2 * i + 1] = v3LeftBorder + fRightEdge * v3Across;
			normals[2 * i] = p.v3Normal;
			normals[2 * i + 1] = p.v3Normal;
			tangents[2 * i] = tangent;
			tangents[2 * i + 1] = tangent;
			float v = i * fVStep;
			uv1[2 * i] = new Vector2(fLeftEdge * textureRepeatU, v * textureRepeatV);
			uv1[2 * i + 1] = new Vector2(fRightEdge * textureRepeatU, v * textureRepeatV);
			uv2[2 * i] = new Vector2(fLeftEdge, v);
			uv2[2 * i + 1] = new Vector2(fRightEdge, v);
		}
	}

	/// <summary>
	/// Triangles of a strip made of vertex pairs (left, right) along the road, two per quad,
	/// facing the side of the road normal.
	/// </summary>
	public static void ComputeSingleStripTriangles(ref int[] triangles, int nVertexCount)
	{
		int nQuadCount = nVertexCount / 2 - 1;
		if (nQuadCount < 0) nQuadCount = 0;
		int nIndexCount = 6 * nQuadCount;
		if (triangles == null || triangles.Length != nIndexCount)
			triangles = new int[nIndexCount];

		for (int i = 0; i < nQuadCount; ++i)
		{
			int o = 6 * i;
			triangles[o] = 2 * i;
			triangles[o + 1] = 2 * i + 2;
			triangles[o + 2] = 2 * i + 1;
			triangles[o + 3] = 2 * i + 1;
			triangles[o + 4] = 2 * i + 2;
			triangles[o + 5] = 2 * i + 3;
		}
	}
}
