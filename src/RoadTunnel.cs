/*
 * Builds a tunnel mesh over a path. Sub-mesh 0 is the wall on the +left side, the last sub-mesh is
 * the wall on the -left side, and those in between sweep a half-circle arch around a point raised
 * above the road. Each sub-mesh is a strip with one vertex pair per inner path point, since the
 * first and last path points are skipped. All strips share one triangle pattern and are merged
 * into the reused m_mesh. Calling with bGenerate false only clears that mesh.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
public class RoadTunnel : MonoBehaviour 
{ 
	/// <summary>
	/// The texture repeats once around the arch (U) and five times along the tunnel (V).
	/// </summary>
	int textureRepeatU = 1; 
	int textureRepeatV = 5;

	/// <summary>
	/// Kept between calls and cleared instead of recreated, so the MeshFilter keeps the same mesh
	/// object.
	/// </summary>
	Mesh m_mesh;

	public void GenerateTunnelGeom (IList<PathPoint> pathPoints, float height, int nSubMeshCount, bool bGenerate) 
	{
		if (m_mesh == null) 
		{
			m_mesh = new Mesh ();
			m_mesh.name = "DynamicTunnelMesh"; 
		} 
		else 
		{
			// Clean up the mesh
			m_mesh.Clear();
		}

		if (bGenerate)
		{
			Mesh[] subMeshes = new Mesh[nSubMeshCount];
			CombineInstance[] combine = new CombineInstance[nSubMeshCount];

			int nPathPointsCount = pathPoints.Count;
			// Two vertices per inner path point. For example, 10 path points give 16 vertices.
			int nVerticesCount = 2 * (nPathPointsCount - 2);	

			for (int i=0; i<nSubMeshCount; ++i)
			{
				subMeshes[i] = new Mesh();
				subMeshes[i].name = "TunnelMeshStrips" + i; 
				
				//Compute vertices and faces
				Vector3[] vertices = new Vector3[nVerticesCount];
				Vector3[] normals = new Vector3[nVerticesCount];
				Vector4[] tangents = new Vector4[nVerticesCount];

				ComputeTunnelVertices(ref vertices, ref normals, ref tangents, pathPoints, height, nSubMeshCount, i);
				subMeshes[i].vertices = vertices;
				subMeshes[i].normals = normals;
				subMeshes[i].tangents = tangents;

				int[] triangles = null;
				ComputeTunnelTriangles(ref triangles, nPathPointsCount);
				subMeshes[i].SetTriangles(triangles, 0);
				
				//Compute UVs
				Vector2[] uv = new Vector2[nVerticesCount];
				ComputeTunnelUV(ref uv, nPathPointsCount, textureRepeatU, textureRepeatV, nSubMeshCount, i);
				subMeshes[i].uv = uv;

				combine[i].mesh = subMeshes[i];
				combine[i].transform = transform.localToWorldMatrix;
			}

			// useMatrices is false, so the transforms set above are not applied and the vertices
			// stay local.
			m_mesh.CombineMeshes( combine, true, false );
			m_mesh.Optimize();
			
			GetComponent<MeshFilter>().sharedMesh = m_mesh;
			AssetHolder assetHolder = AssetHolder.get();
			renderer.sharedMaterial = assetHolder.DefaultTunnel_Material;
			m_mesh.RecalculateBounds();

			// The strips were only merge input, so they are destroyed once combined.
			for (int i=0; i<nSubMeshCount; ++i)
				Destroy(subMeshes[i]);
		}
	}

	public void ComputeTunnelVertices (ref Vector3[] vertices, ref Vector3[] normals, ref Vector4[] tangents, IList<PathPoint> pathPoints, float height, int nSubMeshCount, int nSubMeshIdx)
	{
		int nPathPointsCount = pathPoints.Count;
		int nBasePathPointsCount = nPathPointsCount - 2;
		int nVerticesCount = 2 * nBasePathPointsCount;
		
		// Allocate arrays if necessary
		if (vertices == null || vertices.Length != nVerticesCount)
			vertices = new Vector3[nVerticesCount];
		
		if (normals == null || normals.Length != nVerticesCount)
			normals = new Vector3[nVerticesCount];

		if (tangents == null || tangents.Length != nVerticesCount)
			tangents = new Vector4[nVerticesCount];
		
		for (int i=0; i<nBasePathPointsCount; ++i)
		{
			PathPoint pathPoint = pathPoints[i+1];
			float fHalfWidth = 0.5f * pathPoint.fWidth;

			Vector3 pointPos = pathPoint.v3Position;
			Vector3 fromTo = pathPoint.v3Tangent;
			Vector3 left = pathPoint.v3Left;
			Vector3 normal = pathPoint.v3Normal;
			// topPos is the path point raised by height along its normal. normOffset is 1.1 × the
			// half width, so the arch radius slightly exceeds the road's half width.
			Vector3 topPos = height * normal + pointPos;
			Vector3 leftOffset = left * fHalfWidth;
			Vector3 normOffset = 1.1f * leftOffset;

			// The +left wall runs from the road edge up to topPos + normOffset. The bottom normal
			// points toward topPos, and the top normal faces -left, into the tunnel.
			if (nSubMeshIdx == 0)
			{
				vertices[2*i] = pointPos + leftOffset;
				normals[2*i] = (topPos - (pointPos + leftOffset)).normalized;
				tangents[2*i] = fromTo;
				
				vertices[2*i+1] = topPos + normOffset;
				normals[2*i+1] = -left;
				tangents[2*i+1] = fromTo;
			}
			else if (nSubMeshIdx == nSubMeshCount-1)
			{
				// This mirrors the first wall on the -left side, with the order reversed (top then
				// bottom) and the tangents negated.
				vertices[2*i] = topPos - normOffset;
				normals[2*i] = left;
				tangents[2*i] = -fromTo;
				
				vertices[2*i+1] = pointPos - leftOffset;
				normals[2*i+1] = (topPos - (pointPos - leftOffset)).normalized;
				tangents[2*i+1] = -fromTo;
			}
			else
			{
				// Arch strip k spans the angles (k-1)·180/(n-2) to k·180/(n-2) around -fromTo,
				// using integer division. With n = 6, strip 1 covers 0°–45° and strip 4 covers
				// 135°–180°. This branch runs only when nSubMeshCount is at least 3, so the
				// divisor is at least 1.
				Quaternion quat = Quaternion.AngleAxis( (nSubMeshIdx-1) * 180 / (nSubMeshCount-2), -fromTo);
				Vector3 rotOffset = topPos + quat * normOffset;
				vertices[2*i] = rotOffset;
				normals[2*i] = (topPos - rotOffset).normalized;
				// The tangent sign flips at nSubMeshCount/2, using integer division, so the strips
				// on each side of the arch's middle face opposite ways.
				tangents[2*i] = (nSubMeshIdx < nSubMeshCount/2)?-fromTo:fromTo;
					
				quat = Quaternion.AngleAxis( nSubMeshIdx * 180 / (nSubMeshCount-2), -fromTo);
				rotOffset = topPos + quat * normOffset;
				vertices[2*i+1] = rotOffset;
				normals[2*i+1] = (topPos - rotOffset).normalized;
				tangents[2*i+1] = (nSubMeshIdx < nSubMeshCount/2)?-fromTo:fromTo;
			}
		}
	}
	
	/// <summary>
	/// Computes the tunnel UV.
	/// </summary>
	/// <param name="uv">UV.</param>
	/// <param name="nPathPointCount">N path point count.</param>
	/// <param name="textureRepeatU">Texture repeat U.</param>
	/// <param name="textureRepeatV">Texture repeat V.</param>
	public void ComputeTunnelUV (ref Vector2[] uv, int nPathPointCount, float textureRepeatU, float textureRepeatV, int nSubMeshCount, int nSubMeshIdx)
	{
		int nBasePathPointsCount = nPathPointCount - 2;
		int nVerticesCount = 2 * nBasePathPointsCount;
		
		// Allocate array if necessary
		if (uv == null || uv.Length != nVerticesCount)
			uv = new Vector2[nVerticesCount];
		
		// U is split evenly across the strips. For example, a repeat of 1 over 4 strips puts strip
		// 2 at U 0.5–0.75. V advances one step per face: 10 points and a repeat of 5 give a step
		// of 5/7. With (i-1) below, the first pair starts at V = -5/7.
		float texUStep = textureRepeatU / (float)(nSubMeshCount);
		float texVStep = textureRepeatV / (float)(nPathPointCount-3);
		
		for (int i=0; i<nBasePathPointsCount; ++i)
		{
			uv[2*i] = new Vector2(nSubMeshIdx*texUStep, (i-1)*texVStep);
			uv[2*i+1] = new Vector2((nSubMeshIdx+1)*texUStep, (i-1)*texVStep);
		}
	}
	
	/// <summary>
	/// Computes the tunnel triangles.
	/// </summary>
	/// <param name="triangles">Triangles.</param>
	/// <param name="nPathPointCount">N path point count.</param>
	public void ComputeTunnelTriangles (ref int[] triangles, int nPathPointCount)
	{
		// Constant, the simpler it is, the better.
		
		int nMeshFaceCount = nPathPointCount-3;
		
		// With fewer than 3 path points, this returns without touching the array.
		if (nMeshFaceCount < 0) return;
		
		int nTriangleCount = 6 * nMeshFaceCount;
		
		// Allocate array if necessary
		if(triangles == null || triangles.Length != nTriangleCount)
			triangles = new int [nTriangleCount];
		
		for (int i=0; i<nMeshFaceCount; ++i)
		{
			int nOffset = i * 6;
			// Face i joins pairs i and i+1 with the triangles (2i, 2i+1, 2i+2) and (2i+2, 2i+1,
			// 2i+3). There are count-3 faces for count-2 vertex pairs.
			triangles[nOffset  ] = 2*i;
			triangles[nOffset+1] = 2*i+1;
			triangles[nOffset+2] = 2*i+2;
			triangles[nOffset+3] = 2*i+2;
			triangles[nOffset+4] = 2*i+1;
			triangles[nOffset+5] = 2*i+3;
		}
	}
}
