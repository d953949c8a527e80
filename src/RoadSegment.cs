/*
 * Builds the road mesh of one segment from a list of path points. UpdateMesh asks TrackUtils for
 * one strip per sub-mesh, merges the strips into a single mesh for this object's MeshFilter, and
 * raises the outer edge of the first and last strips into two wall strips. Those wall strips are
 * merged into a child walls object. The Create*Object methods each add a static child at the
 * segment's position and keep its component in an m_ field. UpdateMesh creates the walls child
 * itself when m_Walls is null, and later calls reuse it.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
[AddComponentMenu("Crazy Cars/Road/Road Segment")]
public class RoadSegment : MonoBehaviour
{
	/// <summary>
	/// Child that holds the merged wall mesh. UpdateMesh creates it on the first call and keeps it
	/// for later rebuilds.
	/// </summary>
	[HideInInspector]
		public GameObject m_Walls;
	[HideInInspector]
		public RoadBorder m_Border;
	[HideInInspector]
		public RoadTunnel m_Tunnel;
	[HideInInspector]
		public RoadTunnelOccluder m_TunnelOcc;
	/// <summary>
	/// Initialized here, so a newly added component has settings ready to copy or edit.
	/// </summary>
	public SegmentData data = new SegmentData();

	public void CreateWallsObject()
	{
		// The world position is set to the segment's position before parenting, so the child ends
		// up with a zero local offset.
		m_Walls = new GameObject(name+"_Walls");
		m_Walls.transform.position = transform.position;
		m_Walls.transform.parent = transform;
		m_Walls.AddComponent<MeshRenderer>();
		m_Walls.AddComponent<MeshFilter>();
		m_Walls.isStatic = true;
	}

	public void CreateBorderObject()
	{
		GameObject border = new GameObject(name + "_Border");
		border.transform.position = transform.position;
		border.transform.parent = transform;
		m_Border = border.AddComponent<RoadBorder>();
		border.isStatic = true;
	}

	public void CreateTunnelObject()
	{
		GameObject tunnel = new GameObject(name + "_Tunnel");
		tunnel.transform.position = transform.position;
		tunnel.transform.parent = transform;
		m_Tunnel = tunnel.AddComponent<RoadTunnel>();
		tunnel.isStatic = true;
	}

	public void CreateTunnelOccObject()
	{
		GameObject tunnelOcc = new GameObject(name + "_Tunnel_Occ");
		tunnelOcc.transform.position = transform.position;
		tunnelOcc.transform.parent = transform;
		m_TunnelOcc = tunnelOcc.AddComponent<RoadTunnelOccluder>();
		tunnelOcc.isStatic = true;
	}

	/// <summary>
	/// Strips are indexed across the road. Index 0 also supplies one wall edge and index
	/// nSubMeshCount-1 the other. Every strip uses the same triangle pattern.
	/// </summary>
	public void UpdateMesh(int nSubMeshCount, IList<PathPoint> pathPoints, float textureRepeatU, float textureRepeatV, float wallHeight, WallMaterial wallMaterial)
	{
		AssetHolder assetHolder = AssetHolder.get();

		//Generate an array of meshes to contain mesh strips and use them to combine in one big mesh
		Mesh[] subMeshes = new Mesh[nSubMeshCount];
		CombineInstance[] combineMesh = new CombineInstance[nSubMeshCount];

		Mesh[] wallMeshes = new Mesh[2];
		CombineInstance[] combineWalls = new CombineInstance[2];
		wallMeshes [0] = new Mesh();
		wallMeshes [0].name = "WallMesh0";
		wallMeshes [1] = new Mesh();
		wallMeshes [1].name = "WallMesh1";
		// Stored in each CombineInstance, but with the arguments passed to CombineMeshes below,
		// the matrices are not applied.
		Matrix4x4 localToWorld = transform.localToWorldMatrix;

		for (int nSubMeshIdx=0; nSubMeshIdx<nSubMeshCount; ++nSubMeshIdx)
		{
			subMeshes[nSubMeshIdx] = new Mesh();
			subMeshes[nSubMeshIdx].name = "SegSubMesh"+(nSubMeshIdx).ToString();
			Vector3[] vertices = null;
			Vector3[] normals = null;
			Vector4[] tangents = null;
			Vector2[] uv1 = null;
			Vector2[] uv2 = null;

			// The arrays are passed in as null, so this call must allocate them; vertices.Length
			// is read right after it.
			TrackUtils.ComputeRoadVisualGeom (ref vertices, ref normals, ref tangents, ref uv1, ref uv2,
				pathPoints, textureRepeatU, textureRepeatV, nSubMeshIdx, nSubMeshCount);

			
			int nVertCount = vertices.Length;
			int[] triangles = null;
			// This one index buffer is reused for the wall strip, which has the same vertex count
			// and the same pair layout.
			TrackUtils.ComputeSingleStripTriangles(ref triangles, vertices.Length);

			if (nSubMeshIdx == 0) 
			{
				Vector3[] wallVertices = new Vector3[nVertCount]; 
				Vector2[] wallUv = new Vector2[nVertCount];
				// Takes the even vertex of each pair, which is one road edge, as the wall bottom
				// and raises a copy along its normal as the wall top. For example, vertex (2,0,5)
				// with normal (0,1,0) and wallHeight 100 gives a top of (2,100,5). U follows the
				// road's uv1.y along its length, and V is 0 at the bottom and 1 at the top. The
				// loop writes i+1, so it relies on an even vertex count.
				for (int i = 0; i < nVertCount; i+=2) 
				{
					Vector3 vec1 = vertices[i];
					Vector3 normLeft = normals [i];
					wallVertices [i] = vec1;
					wallVertices [i + 1] = vec1 + wallHeight * normLeft;
					wallUv [i] = new Vector2 (uv1 [i].y, 0);
					wallUv [i + 1] = new Vector2 (uv1 [i].y, 1);
				}
				wallMeshes[0].vertices = wallVertices;
				wallMeshes[0].uv = wallUv;
				wallMeshes[0].SetTriangles(triangles, 0);
				combineWalls [0].mesh = wallMeshes [0];
				combineWalls [0].transform = localToWorld;
			} 
			else if (nSubMeshIdx == nSubMeshCount - 1) 
			{
				Vector3[] wallVertices = new Vector3[nVertCount]; 
				Vector2[] wallUv = new Vector2[nVertCount];
				for (int i = 0; i < nVertCount; i+=2) 
				{
					// The last strip takes the odd vertex of each pair, which is the opposite road
					// edge. It still writes bottom/top into the even/odd slots, so the shared
					// triangle order fits.
					Vector3 vec1 = vertices[i + 1];
					Vector3 normLeft = normals [i + 1];
					wallVertices [i] = vec1;
					wallVertices [i + 1] = vec1 + wallHeight * normLeft;
					wallUv [i] = new Vector2 (uv1 [i].y, 0);
					wallUv [i + 1] = new Vector2 (uv1 [i].y, 1);
				}
				wallMeshes[1].vertices = wallVertices;
				wallMeshes[1].uv = wallUv;
				wallMeshes[1].SetTriangles(triangles, 0);
				combineWalls [1].mesh = wallMeshes [1];
				combineWalls [1].transform = localToWorld;
			}

			subMeshes[nSubMeshIdx].vertices = vertices;
			subMeshes[nSubMeshIdx].normals = normals;
			subMeshes[nSubMeshIdx].tangents = tangents;
			subMeshes[nSubMeshIdx].uv = uv1;
			subMeshes[nSubMeshIdx].uv2 = uv2;
			subMeshes[nSubMeshIdx].SetTriangles(triangles, 0);
			
			combineMesh[nSubMeshIdx].mesh = subMeshes[nSubMeshIdx];
			combineMesh[nSubMeshIdx].transform = localToWorld;
		}

		// final road mesh
		Mesh finalMesh = new Mesh();
		finalMesh.name = "DynamicSegFinalMesh";
		// mergeSubMeshes is true and useMatrices is false, so the result is one sub-mesh with the
		// vertices left in the segment's local space.
		finalMesh.CombineMeshes (combineMesh, true, false);
		finalMesh.Optimize();
		
		// The strips were only input to the merge, and CombineMeshes copies their data, so they
		// can be destroyed here.
		for (int nSubMeshIdx=0; nSubMeshIdx<nSubMeshCount; ++nSubMeshIdx)
			Destroy(subMeshes[nSubMeshIdx]);
		
		MeshFilter mf = GetComponent <MeshFilter>();
		
		if (mf) 
		{
			// A rebuild replaces the mesh of the previous build.
			if (mf.sharedMesh != null)
				Destroy(mf.sharedMesh);
			mf.sharedMesh = finalMesh;
			mf.sharedMesh.RecalculateBounds();
		}

		// The road material comes from the AssetHolder instance returned by AssetHolder.get().
		renderer.sharedMaterial = assetHolder.DefaultRoad_Material;

		// Needed before the walls mesh is assigned below, since m_Walls is read without a null
		// check.
		if (m_Walls == null)
			CreateWallsObject ();

		// Walls mesh
		Mesh finalWallMesh = new Mesh();
		finalWallMesh.name = "DynamicSegFinalWallMesh";
		finalWallMesh.CombineMeshes (combineWalls, true, false);
		// The wall strips were given no normals, so they are derived from the triangles here.
		finalWallMesh.RecalculateNormals ();
        finalWallMesh.Optimize();

		Destroy(wallMeshes [0]);
		Destroy(wallMeshes [1]);
		MeshFilter mfWalls = m_Walls.GetComponent<MeshFilter> ();
		
		if (mfWalls) 
		{
			// On a rebuild, the previous wall mesh is destroyed so each rebuild does not leave an
			// orphaned mesh behind.
			if (mfWalls.sharedMesh != null)
				Destroy(mfWalls.sharedMesh);
			mfWalls.sharedMesh = finalWallMesh;
			mfWalls.sharedMesh.RecalculateBounds();
		}

		MeshRenderer mrWalls = m_Walls.GetComponent<MeshRenderer> ();
		if (mrWalls)
		{
			Material wallMat;
            switch (wallMaterial)
            {
			// Any WallMaterial value not listed falls through to the slide wall material.
			default:
			case WallMaterial.Slide:
				wallMat = assetHolder.SlideWall_Material;
                break;

			case WallMaterial.Invisible:
				wallMat = assetHolder.InvisibleWall_Material;
                break;
            }
			mrWalls.sharedMaterial = wallMat;
		}
		
		
		gameObject.isStatic = true;
	}
}
