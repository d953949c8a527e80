/*
 * Builds a three-sided shell over the path, made of a +left side, a top and a -left side, that is
 * wider and taller than the road. The three strips are merged into one rendered mesh. In play
 * mode, each strip also becomes the mesh of one of three child MeshColliders created in Awake.
 * Each call clears the reused render mesh and, in play mode, destroys the previous collider meshes
 * before rebuilding. With bGenerate false, both are left empty.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
public class RoadTunnelOccluder : MonoBehaviour 
{
	Mesh m_mesh;
	/// <summary>
	/// One collider per side; the array index matches the sub-mesh index built in
	/// GenerateTunnelOccGeom.
	/// </summary>
	MeshCollider[] m_flareOcculders;

	void Awake()
	{
		// Awake creates the collider array. When Awake has not run, the null checks below skip all
		// collider work.
		m_flareOcculders = new MeshCollider[3];
		for (int i=0; i<3; ++i)
		{
			GameObject gameObj = new GameObject("FlareOccluder_"+i);
			Transform gameObjTransform = gameObj.transform;
			gameObjTransform.parent = transform;
			gameObjTransform.localPosition = Vector3.zero;
			gameObjTransform.localRotation = Quaternion.identity;
			m_flareOcculders[i] = gameObj.AddComponent<MeshCollider>();
		}
	}
	
	public void GenerateTunnelOccGeom (IList<PathPoint> pathPoints, float height, bool bGenerate) 
	{
		if (m_mesh == null) 
		{
			m_mesh = new Mesh ();
			m_mesh.name = "DynamicTunnelOccluderMesh"; 
		} 
		else 
		{
			m_mesh.Clear();
		}

		// Destroy is used only while playing, so in edit mode the collider meshes are left as they
		// are.
		if (m_flareOcculders != null && Application.isPlaying)
		{
			// Void mesh of colliders before calculating new ones in case of geometry modification,
			// and destroy the previous ones.
			for (int i=0; i<3; ++i)
			{
				if (m_flareOcculders[i].sharedMesh != null)
					Destroy(m_flareOcculders[i].sharedMesh);
				m_flareOcculders[i].sharedMesh = null;
			}
		}

		if (bGenerate)
		{
			Mesh[] subMeshes = new Mesh[3];
			CombineInstance[] combine = new CombineInstance[3];
			
			int nPathPointsCount = pathPoints.Count;
			int nBasePathPointsCount = nPathPointsCount - 2;
			int nVerticesCount = 2 * nBasePathPointsCount;	
			
			for (int i=0; i<3; ++i)
			{
				subMeshes[i] = new Mesh();
				subMeshes[i].name = "TunnelOccluderStripMesh" + i; 
				
				//Compute vertices and faces
				Vector3[] vertices = new Vector3[nVerticesCount];
				
				ComputeTunnelOccVertices(ref vertices, pathPoints, height, i);
				subMeshes[i].vertices = vertices;

				int[] triangles = null;
				ComputeTunnelOccTriangles(ref triangles, nPathPointsCount);
				subMeshes[i].SetTriangles(triangles, 0);
				
				//Compute UVs
				Vector2[] uv = new Vector2[nVerticesCount];
				ComputeTunnelOccUV(ref uv, nPathPointsCount);
				subMeshes[i].uv = uv;
				
				combine[i].mesh = subMeshes[i];
				combine[i].transform = transform.localToWorldMatrix;

				if (m_flareOcculders != null && Application.isPlaying)
				{
					// In play mode, these strips are not destroyed after merging, because they
					// live on as collider meshes. They are destroyed at the start of the next
					// call.
					subMeshes[i].RecalculateBounds();
					subMeshes[i].RecalculateNormals();
					m_flareOcculders[i].sharedMesh = null;
					m_flareOcculders[i].sharedMesh = subMeshes[i];
				}
			}

			m_mesh.CombineMeshes( combine, true, false );
			m_mesh.Optimize();

			GetComponent<MeshFilter>().sharedMesh = m_mesh;
			AssetHolder assetHolder = AssetHolder.get();
			renderer.sharedMaterial = assetHolder.ConcreteBorder_Material;
			m_mesh.RecalculateBounds();
			m_mesh.RecalculateNormals();
		}
	}
	
	public void ComputeTunnelOccVertices (ref Vector3[] vertices, IList<PathPoint> pathPoints, float height, int nSubMeshIdx)
	{
		int nPathPointsCount = pathPoints.Count;
		int nBasePathPointsCount = nPathPointsCount - 2;
		int nVerticesCount = 2 * nBasePathPointsCount;
		
		// Allocate arrays if necessary
		if (vertices == null || vertices.Length != nVerticesCount)
			vertices = new Vector3[nVerticesCount];
		
		for (int i=0; i<nBasePathPointsCount; ++i)
		{
			PathPoint pathPoint = pathPoints[i+1];
			// The sides sit 0.7 × width from the centre, so the shell is 1.4 × the road width. The
			// top is placed 0.7 × width + height above the point. For example, width 10 and height
			// 20 give sides at ±7 and a top 27 up.
			float fHalfWidth = 0.7f * pathPoint.fWidth;
			float fPosOffset = 0.7f * pathPoint.fWidth + height;

			Vector3 pointPos = pathPoint.v3Position;
			Vector3 normal = pathPoint.v3Normal;
			Vector3 left = pathPoint.v3Left;

			// Index 0 runs up the +left side, index 1 crosses the top from +left to -left, and any
			// other index runs down the -left side.
			if (nSubMeshIdx == 0)
			{
				vertices[2*i] = pointPos + left * fHalfWidth;
				vertices[2*i+1] = pointPos + left * fHalfWidth + normal * fPosOffset;
			}
			else if (nSubMeshIdx == 1)
			{
				vertices[2*i] = pointPos + left * fHalfWidth + normal * fPosOffset;
				vertices[2*i+1] = pointPos - left * fHalfWidth + normal * fPosOffset;
			}
			else
			{
				vertices[2*i] = pointPos - left * fHalfWidth + normal * fPosOffset;
				vertices[2*i+1] = pointPos - left * fHalfWidth;

			}
		}
	}
	
	public void ComputeTunnelOccUV (ref Vector2[] uv, int nPathPointCount)
	{
		int nBasePathPointsCount = nPathPointCount - 2;
		int nVerticesCount = 2 * nBasePathPointsCount;
		
		// Allocate array if necessary
		if (uv == null || uv.Length != nVerticesCount)
			uv = new Vector2[nVerticesCount];
		
		for (int i=0; i<nBasePathPointsCount; ++i)
		{
			// U goes from 0 to 1 across each side, and V equals the inner point index, so the
			// texture repeats once per path point.
			uv[2*i] = new Vector2(0, i);
			uv[2*i+1] = new Vector2(1, i);
		}
	}

	public void ComputeTunnelOccTriangles (ref int[] triangles, int nPathPointCount)
	{
		// Constant, the simpler it is, the better.
		
		int nMeshFaceCount = nPathPointCount-3;
		
		// Same strip pattern as RoadTunnel: with fewer than 3 points the array is left untouched,
		// and otherwise each face gets two triangles.
		if (nMeshFaceCount < 0) return;
		
		int nTriangleCount = 6 * nMeshFaceCount;
		
		// Allocate array if necessary
		if(triangles == null || triangles.Length != nTriangleCount)
			triangles = new int [nTriangleCount];
		
		for (int i=0; i<nMeshFaceCount; ++i)
		{
			int nOffset = i * 6;
			triangles[nOffset  ] = 2*i;
			triangles[nOffset+1] = 2*i+1;
			triangles[nOffset+2] = 2*i+2;
			triangles[nOffset+3] = 2*i+2;
			triangles[nOffset+4] = 2*i+1;
			triangles[nOffset+5] = 2*i+3;
		}
	}
}
