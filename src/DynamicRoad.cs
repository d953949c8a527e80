using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The physical road around the player: one object per segment (a flat road mesh with a mesh
/// collider on the "Road" layer, side walls with a mesh collider on the first layer of
/// GameConfig.wallsLayerMask, a tunnel vault with its occluder shell and obstacles when the segment
/// has them), built for the segments from segmentsBehind before the player's segment to
/// segmentsAhead after it and destroyed behind.
/// It also tracks the player's path point and gives the spawn poses.
/// </summary>
public class DynamicRoad : MonoBehaviour
{
	public Transform playerTransform;
	public int segmentsBehind = 1;
	public int segmentsAhead = 3;
	public int startPathIndex = 1;
	public float spawnHeight = 0.5f;
	public float tunnelHeight = 7f;
	public float laneWidth = 3.5f;

	private NeverEndingPath m_path;
	private Dictionary<int, GameObject> m_segmentObjects = new Dictionary<int, GameObject>();
	private int m_nSpawnIndex;
	private float m_fSpawnLateral;

	/// <summary>
	/// Global path index of the player, with fraction.
	/// </summary>
	public float PlayerPathIndex { get; private set; }

	/// <summary>
	/// The path point nearest to the player, in world space.
	/// </summary>
	public PathPoint PlayerPathPoint { get; private set; }

	public Vector3 currentWorldRoadDirection
	{
		get { return PlayerPathPoint.v3Tangent; }
	}

	public void Init()
	{
		m_path = GameSingleton.Instance.pathAdapter;
		PlayerPathIndex = startPathIndex;
		PlayerPathPoint = m_path.GetPathPoint(startPathIndex);
		m_nSpawnIndex = startPathIndex;
		m_fSpawnLateral = 0f;
		UpdateSegments();
	}

	/// <summary>
	/// A pose on the road: at start the start pose, later at the player's current path point,
	/// at its side offset kept inside the road.
	/// </summary>
	public void GetValidSpawn(out Vector3 position, out Quaternion rotation)
	{
		PathPoint p = m_path.GetPathPoint(m_nSpawnIndex);
		float fMax = Mathf.Max(0f, 0.5f * p.fWidth - 2f);
		float fLateral = Mathf.Clamp(m_fSpawnLateral, -fMax, fMax);
		position = p.v3Position - fLateral * p.v3Left + spawnHeight * p.v3Normal;
		rotation = Quaternion.LookRotation(p.v3Tangent, p.v3Normal);
	}

	/// <summary>
	/// Moves the spawn point one path point ahead.
	/// </summary>
	public void GoForward()
	{
		++m_nSpawnIndex;
	}

	void Update()
	{
		if (m_path == null)
			return;
		if (playerTransform != null)
		{
			Vector3 v3Player = playerTransform.position;
			PlayerPathIndex = m_path.LocatePathIndex(v3Player, PlayerPathIndex);
			int nIndex = Mathf.Clamp(Mathf.RoundToInt(PlayerPathIndex), 0, m_path.LastPathIndex);
			PlayerPathPoint = m_path.GetPathPoint(nIndex);
			m_nSpawnIndex = nIndex;
			// Side offset toward the right of the road (the player's lanes) is positive.
			m_fSpawnLateral = -Vector3.Dot(v3Player - PlayerPathPoint.v3Position, PlayerPathPoint.v3Left);
		}
		UpdateSegments();
	}

	void OnDestroy()
	{
		playerTransform = null;
		m_path = null;
		PlayerPathPoint = null;
	}

	// Builds the segments around the player and destroys the others.
	private void UpdateSegments()
	{
		PathService service = m_path.pathService;
		int nCurrent = m_path.GetSegmentIndexAt(PlayerPathIndex);
		int nFrom = Mathf.Max(0, nCurrent - segmentsBehind);
		int nTo = Mathf.Min(service.SegmentCount - 1, nCurrent + segmentsAhead);

		List<int> toRemove = null;
		foreach (KeyValuePair<int, GameObject> pair in m_segmentObjects)
		{
			if (pair.Key < nFrom || pair.Key > nTo)
			{
				if (toRemove == null) toRemove = new List<int>();
				toRemove.Add(pair.Key);
			}
		}
		if (toRemove != null)
		{
			foreach (int s in toRemove)
			{
				Destroy(m_segmentObjects[s]);
				m_segmentObjects.Remove(s);
			}
		}

		for (int s = nFrom; s <= nTo; ++s)
		{
			if (!m_segmentObjects.ContainsKey(s))
				m_segmentObjects[s] = BuildSegment(s);
		}
	}

	private GameObject BuildSegment(int nSegment)
	{
		PathService service = m_path.pathService;
		SegmentData data = service.GetSegmentData(nSegment);
		int nPerCP = m_path.PathIndexPerControlPoint;
		int nFirstCP = service.GetSegmentFirstControlPoint(nSegment);
		int nLastCP = service.GetSegmentLastControlPoint(nSegment);
		// Guard point, the segment's points from its first to its last control point, guard point.
		IList<PathPoint> points = m_path.GetPathPoints(nFirstCP * nPerCP - 1, (nLastCP - nFirstCP) * nPerCP + 3);
		AssetHolder assetHolder = AssetHolder.get();

		// Road surface
		GameObject road = new GameObject("RoadSegment_" + nSegment);
		road.transform.parent = transform;
		road.layer = LayerMask.NameToLayer("Road");
		Vector3[] vertices = null;
		Vector3[] normals = null;
		Vector4[] tangents = null;
		Vector2[] uv1 = null;
		Vector2[] uv2 = null;
		int[] triangles = null;
		TrackUtils.ComputeRoadVisualGeom(ref vertices, ref normals, ref tangents, ref uv1, ref uv2, points, 3f, 100f, 0, 1);
		TrackUtils.ComputeSingleStripTriangles(ref triangles, vertices.Length);
		Mesh roadMesh = new Mesh();
		roadMesh.name = "RoadMesh_" + nSegment;
		roadMesh.vertices = vertices;
		roadMesh.normals = normals;
		roadMesh.tangents = tangents;
		roadMesh.uv = uv1;
		roadMesh.uv2 = uv2;
		roadMesh.triangles = triangles;
		roadMesh.RecalculateBounds();
		road.AddComponent<MeshFilter>().sharedMesh = roadMesh;
		MeshRenderer roadRenderer = road.AddComponent<MeshRenderer>();
		if (assetHolder != null)
			roadRenderer.sharedMaterial = assetHolder.DefaultRoad_Material;
		road.AddComponent<MeshCollider>().sharedMesh = roadMesh;

		// Side walls, both facing the road
		GameObject walls = new GameObject("Walls");
		walls.transform.parent = road.transform;
		walls.layer = WallsLayer;
		Mesh wallMesh = BuildWallMesh(vertices, normals, points);
		walls.AddComponent<MeshFilter>().sharedMesh = wallMesh;
		MeshRenderer wallRenderer = walls.AddComponent<MeshRenderer>();
		if (assetHolder != null)
			wallRenderer.sharedMaterial = data.wallMaterial == WallMaterial.Invisible ? assetHolder.InvisibleWall_Material : assetHolder.SlideWall_Material;
		walls.AddComponent<MeshCollider>().sharedMesh = wallMesh;

		if (data.generateTunnel)
		{
			GameObject tunnel = new GameObject("Tunnel");
			tunnel.transform.parent = road.transform;
			tunnel.AddComponent<MeshFilter>();
			tunnel.AddComponent<MeshRenderer>();
			tunnel.AddComponent<RoadTunnel>().GenerateTunnelGeom(points, tunnelHeight, 6, true);
			GameObject tunnelOcc = new GameObject("Tunnel_Occ");
			tunnelOcc.transform.parent = road.transform;
			tunnelOcc.AddComponent<MeshFilter>();
			tunnelOcc.AddComponent<MeshRenderer>();
			tunnelOcc.AddComponent<RoadTunnelOccluder>().GenerateTunnelOccGeom(points, tunnelHeight, true);
		}

		if (data.obstacle)
		{
			// Lane l spans l..l+1 lane widths from the centre line, positive on the player's side.
			PathPoint p = m_path.GetPathPoint(Mathf.RoundToInt((nFirstCP + data.obstacleControlPointIndex) * nPerCP));
			float fLanes = Mathf.Max(1, data.laneOccupiedCount);
			float fOffset = laneWidth * (data.laneIndex + 0.5f * fLanes);
			GameObject obstacle = new GameObject("Obstacle");
			obstacle.transform.parent = road.transform;
			obstacle.layer = WallsLayer;
			obstacle.transform.position = p.v3Position - fOffset * p.v3Left + 0.75f * p.v3Normal;
			obstacle.transform.rotation = Quaternion.LookRotation(p.v3Tangent, p.v3Normal);
			obstacle.AddComponent<BoxCollider>().size = new Vector3(laneWidth * fLanes, 1.5f, 2f);
			obstacle.AddComponent<RoadObstacle>().type = data.obstacleType;
		}
		return road;
	}

	// Walls and obstacles go on the first layer of the config's walls mask.
	private static int WallsLayer
	{
		get
		{
			int nMask = GameSingleton.Instance.config.wallsLayerMask;
			for (int i = 0; i < 32; ++i)
			{
				if ((nMask & (1 << i)) != 0)
					return i;
			}
			return 0;
		}
	}

	// Left wall along the even (left) road edge and right wall along the odd one, raised by the
	// wall height along the normal, with triangles facing the road.
	private Mesh BuildWallMesh(Vector3[] roadVertices, Vector3[] roadNormals, IList<PathPoint> points)
	{
		int nSections = roadVertices.Length / 2;
		Vector3[] vertices = new Vector3[4 * nSections];
		Vector2[] uv = new Vector2[4 * nSections];
		for (int i = 0; i < nSections; ++i)
		{
			float fHeight = points[i + 1].fWallHeight;
			for (int side = 0; side < 2; ++side)
			{
				int v = 2 * side * nSections + 2 * i;
				Vector3 bottom = roadVertices[2 * i + side];
				vertices[v] = bottom;
				vertices[v + 1] = bottom + fHeight * roadNormals[2 * i + side];
				uv[v] = new Vector2(i, 0f);
				uv[v + 1] = new Vector2(i, 1f);
			}
		}
		int nQuads = Mathf.Max(0, nSections - 1);
		int[] triangles = new int[12 * nQuads];
		for (int i = 0; i < nQuads; ++i)
		{
			// Left wall: bottom, top, next bottom faces right (into the road).
			int v = 2 * i;
			int o = 12 * i;
			triangles[o] = v; triangles[o + 1] = v + 1; triangles[o + 2] = v + 2;
			triangles[o + 3] = v + 2; triangles[o + 4] = v + 1; triangles[o + 5] = v + 3;
			// Right wall: the other winding faces left (into the road).
			v = 2 * nSections + 2 * i;
			triangles[o + 6] = v; triangles[o + 7] = v + 2; triangles[o + 8] = v + 1;
			triangles[o + 9] = v + 1; triangles[o + 10] = v + 2; triangles[o + 11] = v + 3;
		}
		Mesh mesh = new Mesh();
		mesh.name = "WallMesh";
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}
}
