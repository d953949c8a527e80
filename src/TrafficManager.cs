using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cuts the endless path into traffic bubbles of PathIndexPerBubble path indices and runs the
/// traffic in a window of bubbles around the player: a pool of simple traffic cars, each a
/// kinematic logic body (SimpleTrafficVehicle) with a physical visual body (TrafficVisual,
/// TrafficCollider) hung on it by a joint. Cars that fall out of the window come back ahead of
/// the player on a random lane. It also keeps the AIs (IAI) inside traffic in the right bubble.
/// The segments coming into the window ahead bring their bonus truck (a traffic vehicle on the
/// segment's lane) and, once GameState has called the police, their police roadblock.
/// Lanes: lane index x is x lane widths from the centre line, positive on the player's side
/// (against v3Left); lane centres are at +-0.5, +-1.5, ...; cars on lanes below 0 come
/// the other way.
/// </summary>
public class TrafficManager : MonoBehaviour
{
	public float laneWidth = 3.5f;
	public int vehicleCount = 8;
	/// <summary>
	/// Traffic speed in metres per second.
	/// </summary>
	public float trafficSpeed = 15f;
	public int controlPointsPerBubble = 4;
	public int bubblesBehind = 1;
	public int bubblesAhead = 3;

	public int PathIndexPerBubble { get; private set; }

	private NeverEndingPath m_path;
	private lwCar_Gameplay m_playerCar;
	private bool m_bActive = true;
	private bool m_bStopped;
	private int m_nPlayerBubble;
	private Dictionary<int, TrafficBubble> m_bubbles = new Dictionary<int, TrafficBubble>();
	private List<IAI> m_pnjs = new List<IAI>();
	private List<TrafficInstance> m_instances = new List<TrafficInstance>();
	private TrafficInstance m_truck;
	private int m_nTruckSegment = -1;
	private GameObject m_policeBlock;
	private float m_fPoliceBlockIndex;
	private int m_nPoliceSegment = -1;

	private float PlayerPathIndex
	{
		get
		{
			DynamicRoad road = GameSingleton.Instance.dynamicRoad;
			return road != null ? road.PlayerPathIndex : 0f;
		}
	}

	public void Init()
	{
		m_path = GameSingleton.Instance.pathAdapter;
		PathIndexPerBubble = controlPointsPerBubble * m_path.PathIndexPerControlPoint;
		for (int i = 0; i < vehicleCount; ++i)
			m_instances.Add(CreateVehicle(i));
		m_truck = CreateInstance("BonusTruck", (GameObject)Instantiate(AssetHolder.get().BonusTruck_Prefab));
		m_policeBlock = (GameObject)Instantiate(AssetHolder.get().PoliceBlock_Prefab);
		m_policeBlock.SetActiveRecursively(false);
	}

	public void SetPlayerCar(lwCar_Gameplay playerCar)
	{
		m_playerCar = playerCar;
		// First cars from half a bubble ahead (clear of the start grid) to the window's end.
		float fFrom = PlayerPathIndex + 0.5f * PathIndexPerBubble;
		float fTo = PlayerPathIndex + bubblesAhead * PathIndexPerBubble;
		int nCount = ActiveCount;
		for (int i = 0; i < nCount; ++i)
			Place(m_instances[i], fFrom + (i + Random.value) * (fTo - fFrom) / nCount);
	}

	public void SetActive(bool bActive)
	{
		m_bActive = bActive;
		foreach (TrafficInstance instance in AllInstances)
		{
			bool bShow = bActive && instance.HasFlag(TrafficInstance.StateFlag.Usable);
			instance.vehicle.gameObject.SetActiveRecursively(bShow);
			instance.visual.SetActiveRecursively(bShow);
		}
	}

	/// <summary>
	/// Traffic stops where it is and no car comes back.
	/// </summary>
	public void StopTraffic()
	{
		m_bStopped = true;
		foreach (TrafficInstance instance in AllInstances)
			instance.SetFlag(TrafficInstance.StateFlag.Stopped, true);
	}

	/// <summary>
	/// Every car is placed again ahead of the player (cars still in a crash cut scene once it ends);
	/// a roadblock not yet passed comes back too.
	/// </summary>
	public void PlayerRespawned()
	{
		foreach (TrafficInstance instance in m_instances)
			instance.SetFlag(TrafficInstance.StateFlag.Usable, false);
		if (m_policeBlock.active)
		{
			m_policeBlock.SetActiveRecursively(false);
			m_nPoliceSegment = -1;
		}
	}

	public bool IsInsideTraffic(IAI ai)
	{
		if (m_path == null)
			return false;
		float fIndex = ai.GlobalPathIndex;
		float fPlayer = PlayerPathIndex;
		return fIndex >= fPlayer - bubblesBehind * PathIndexPerBubble && fIndex <= fPlayer + bubblesAhead * PathIndexPerBubble;
	}

	/// <summary>
	/// An AI enters traffic: it gets the bubble of its global path index.
	/// </summary>
	public void AddPNJ(IAI ai)
	{
		if (!m_pnjs.Contains(ai))
			m_pnjs.Add(ai);
		if (ai.Instance == null)
			ai.Instance = new TrafficInstance();
		SetBubble(ai, ai.GlobalPathIndex);
	}

	public TrafficBubble GetBubble(int nBubble)
	{
		TrafficBubble bubble;
		if (m_bubbles.TryGetValue(nBubble, out bubble))
			return bubble;

		int N = PathIndexPerBubble;
		bubble = new TrafficBubble();
		bubble.nGlobalBubbleIndex = nBubble;
		bubble.v3Position = Vector3.zero;
		// Guard point, N+1 points from the bubble's first path index, guard point.
		bubble.pathPoints = m_path.GetPathPoints(nBubble * N - 1, N + 3);
		bubble.bIsTunnel = m_path.IsTunnelAt(nBubble * N + N / 2);
		bubble.bIsBubbleBeforeRaceEnd = (nBubble + 1) * N <= m_path.endControlPointIndex * m_path.PathIndexPerControlPoint;
		bubble.nAvailableLaneCount = 2 * LaneCount(bubble.pathPoints[N / 2 + 1]);
		SegmentData segment = m_path.GetSegmentAt(nBubble * N + N / 2);
		if (segment.bonusTruck)
			bubble.nBonusTruckLaneIndex = segment.laneIndex;
		m_bubbles[nBubble] = bubble;
		return bubble;
	}

	void FixedUpdate()
	{
		if (m_path == null)
			return;
		float fPlayer = PlayerPathIndex;
		int N = PathIndexPerBubble;

		foreach (IAI ai in m_pnjs)
		{
			TrafficInstance instance = ai.Instance;
			if (instance != null && instance.bubble != null && IsInsideTraffic(ai)
				&& Mathf.FloorToInt(ai.GlobalPathIndex / N) != instance.bubble.nGlobalBubbleIndex)
			{
				SetBubble(ai, ai.GlobalPathIndex);
			}
		}

		if (!m_bActive || m_playerCar == null)
			return;

		int nCount = ActiveCount;
		for (int i = 0; i < nCount; ++i)
		{
			TrafficInstance instance = m_instances[i];
			if (instance.HasFlag(TrafficInstance.StateFlag.Usable))
			{
				float fIndex = GlobalPathIndex(instance);
				if (!m_bStopped && (fIndex < fPlayer - bubblesBehind * N || fIndex > fPlayer + bubblesAhead * N))
					instance.SetFlag(TrafficInstance.StateFlag.Usable, false);
				else if (instance.fBubblePathIndex < 1f || instance.fBubblePathIndex >= N + 1)
					SetBubble(instance, fIndex);
			}
			if (!instance.HasFlag(TrafficInstance.StateFlag.Usable) && !m_bStopped)
				Place(instance, fPlayer + Random.Range(1f, bubblesAhead) * N);
		}
		if (!m_bStopped)
			UpdateTruckAndPolice(fPlayer);

		int nPlayerBubble = Mathf.FloorToInt(fPlayer / N);
		if (nPlayerBubble != m_nPlayerBubble)
		{
			m_nPlayerBubble = nPlayerBubble;
			ForgetOldBubbles();
		}
	}

	void OnDestroy()
	{
		m_path = null;
		m_playerCar = null;
		m_bubbles.Clear();
		m_pnjs.Clear();
		m_instances.Clear();
		m_truck = null;
		m_policeBlock = null;
	}

	private IEnumerable<TrafficInstance> AllInstances
	{
		get
		{
			foreach (TrafficInstance instance in m_instances)
				yield return instance;
			yield return m_truck;
		}
	}

	/// <summary>
	/// The truck leaves the window like the cars; the roadblock counts as avoided once the player
	/// is past it. The next segments of the window ahead (from half a bubble ahead) bring their
	/// truck on the segment's lane and, when the police are called, their roadblock across the
	/// road at policeControlPointIndex.
	/// </summary>
	private void UpdateTruckAndPolice(float fPlayer)
	{
		int N = PathIndexPerBubble;
		if (m_truck.HasFlag(TrafficInstance.StateFlag.Usable))
		{
			float fIndex = GlobalPathIndex(m_truck);
			if (fIndex < fPlayer - bubblesBehind * N || fIndex > fPlayer + bubblesAhead * N)
				Park(m_truck);
			else if (m_truck.fBubblePathIndex < 1f || m_truck.fBubblePathIndex >= N + 1)
				SetBubble(m_truck, fIndex);
		}
		if (m_policeBlock.active && !m_playerCar.bUsedInCutScene && fPlayer > m_fPoliceBlockIndex + 0.5f * m_path.PathIndexPerControlPoint)
		{
			m_policeBlock.SetActiveRecursively(false);
			lwCar_Stats stats = m_playerCar.GetComponent<lwCar_Stats>();
			if (stats != null)
				stats.PoliceAvoidedCount++;
			GameSingleton.Instance.context.UpdateIncAvoidedPoliceCount();
		}

		PathService service = m_path.pathService;
		float fFrom = fPlayer + 0.5f * N;
		float fTo = Mathf.Min(fPlayer + bubblesAhead * N, m_path.LastPathIndex);
		for (int s = m_path.GetSegmentIndexAt(fFrom); s <= m_path.GetSegmentIndexAt(fTo); ++s)
		{
			SegmentData segment = service.GetSegmentData(s);
			float fFirst = service.GetSegmentFirstControlPoint(s);
			float fTruck = (fFirst + segment.controlPointIndex) * m_path.PathIndexPerControlPoint;
			if (segment.bonusTruck && s > m_nTruckSegment && !m_truck.HasFlag(TrafficInstance.StateFlag.Usable) && fTruck >= fFrom && fTruck <= fTo)
			{
				m_nTruckSegment = s;
				PlaceOnLane(m_truck, fTruck, segment.laneIndex + 0.5f, trafficSpeed);
			}
			float fBlock = (fFirst + segment.policeControlPointIndex) * m_path.PathIndexPerControlPoint;
			if (segment.policeRoadBlock && s > m_nPoliceSegment && !m_policeBlock.active && fBlock >= fFrom && fBlock <= fTo
				&& GameSingleton.Instance.gameState.isPoliceCalled)
			{
				m_nPoliceSegment = s;
				m_fPoliceBlockIndex = fBlock;
				// Across the player's lanes, its front toward the centre line.
				PathPoint p = m_path.GetPathPoint(Mathf.RoundToInt(fBlock));
				m_policeBlock.transform.position = p.v3Position - laneWidth * p.v3Left;
				m_policeBlock.transform.rotation = Quaternion.LookRotation(p.v3Left, p.v3Normal);
				m_policeBlock.SetActiveRecursively(true);
			}
		}
	}

	private int ActiveCount
	{
		get
		{
			GameState gameState = GameSingleton.Instance.gameState;
			float fFactor = gameState != null ? gameState.GetTrafficFactor() : 1f;
			return Mathf.Clamp(Mathf.RoundToInt(vehicleCount * fFactor), 0, m_instances.Count);
		}
	}

	private int LaneCount(PathPoint p)
	{
		return Mathf.Max(1, Mathf.FloorToInt(0.5f * p.fWidth / laneWidth));
	}

	private float GlobalPathIndex(TrafficInstance instance)
	{
		return instance.bubble.nGlobalBubbleIndex * PathIndexPerBubble + instance.fBubblePathIndex - 1f;
	}

	private void SetBubble(TrafficInstance instance, float fGlobalIndex)
	{
		int nBubble = Mathf.FloorToInt(fGlobalIndex / PathIndexPerBubble);
		instance.bubble = GetBubble(nBubble);
		instance.fBubblePathIndex = fGlobalIndex + 1f - nBubble * PathIndexPerBubble;
	}

	private void SetBubble(IAI ai, float fGlobalIndex)
	{
		int nBubble = Mathf.FloorToInt(fGlobalIndex / PathIndexPerBubble);
		ai.SetTrafficBubble(GetBubble(nBubble));
		ai.Instance.fBubblePathIndex = fGlobalIndex + 1f - nBubble * PathIndexPerBubble;
	}

	/// <summary>
	/// Puts a car on the road at a global path index, on a random lane of a random direction
	/// (weighed by the segment's forward and backward densities). It stays parked when the place
	/// is past the end of the road, has no traffic, the lane is an obstacle's, or the car is still
	/// in a cut scene.
	/// </summary>
	private void Place(TrafficInstance instance, float fGlobalIndex)
	{
		TrafficCollider trafficCollider = instance.visual.GetComponent<TrafficCollider>();
		if (trafficCollider.bUsedInCutScene)
			return;
		if (fGlobalIndex > m_path.LastPathIndex || m_path.GetSegmentAt(fGlobalIndex).trafficDensity <= 0f)
		{
			Park(instance);
			return;
		}

		SegmentData segment = m_path.GetSegmentAt(fGlobalIndex);
		float fForward = segment.fwTrafficDensity + segment.bwTrafficDensity > 0f ? segment.fwTrafficDensity / (segment.fwTrafficDensity + segment.bwTrafficDensity) : 0.5f;
		float fSign = Random.value < fForward ? 1f : -1f;
		int nLanes = LaneCount(m_path.GetPathPoint(Mathf.RoundToInt(fGlobalIndex)));
		float fLane = fSign * (Random.Range(0, nLanes) + 0.5f);
		if (IsLaneBlocked(fGlobalIndex, fLane))
		{
			Park(instance);
			return;
		}
		PlaceOnLane(instance, fGlobalIndex, fLane, trafficSpeed * Random.Range(0.8f, 1.2f));
	}

	// The lanes of an obstacle (from laneIndex, laneOccupiedCount lanes wide) take no traffic in its
	// segment and the segments on either side, which the cars would drive into.
	private bool IsLaneBlocked(float fGlobalIndex, float fLane)
	{
		int nSegment = m_path.GetSegmentIndexAt(fGlobalIndex);
		for (int s = Mathf.Max(0, nSegment - 1); s <= Mathf.Min(nSegment + 1, m_path.pathService.SegmentCount - 1); ++s)
		{
			SegmentData segment = m_path.pathService.GetSegmentData(s);
			if (segment.obstacle && fLane > segment.laneIndex && fLane < segment.laneIndex + Mathf.Max(1, segment.laneOccupiedCount))
				return true;
		}
		return false;
	}

	private void PlaceOnLane(TrafficInstance instance, float fGlobalIndex, float fLane, float fSpeed)
	{
		TrafficVehicleBase vehicle = instance.vehicle;
		SetBubble(instance, fGlobalIndex);
		instance.fLaneIndex = fLane;
		instance.nInitialLaneIndex = Mathf.FloorToInt(fLane);
		instance.state = TrafficInstance.StateFlag.Usable | TrafficInstance.StateFlag.InsideWindow;

		vehicle.Speed = fSpeed * m_path.meter2VisualPathIndex;
		vehicle.gameObject.SetActiveRecursively(true);
		instance.visual.layer = LayerMask.NameToLayer("Traffic");
		Rigidbody visualBody = instance.visual.rigidbody;
		visualBody.velocity = Vector3.zero;
		visualBody.angularVelocity = Vector3.zero;
		vehicle.SetVisible(true);
		visualBody.velocity = fSpeed * vehicle.transform.forward;
	}

	private void Park(TrafficInstance instance)
	{
		instance.SetFlag(TrafficInstance.StateFlag.Usable, false);
		instance.vehicle.gameObject.SetActiveRecursively(false);
		instance.visual.SetActiveRecursively(false);
	}

	// Drops the bubbles behind the window that no car or AI uses any more.
	private void ForgetOldBubbles()
	{
		List<int> old = new List<int>();
		foreach (int nBubble in m_bubbles.Keys)
		{
			if (nBubble < m_nPlayerBubble - bubblesBehind - 1)
				old.Add(nBubble);
		}
		foreach (TrafficInstance instance in m_instances)
		{
			if (instance.bubble != null)
				old.Remove(instance.bubble.nGlobalBubbleIndex);
		}
		foreach (IAI ai in m_pnjs)
		{
			if (ai.Instance != null && ai.Instance.bubble != null)
				old.Remove(ai.Instance.bubble.nGlobalBubbleIndex);
		}
		foreach (int nBubble in old)
			m_bubbles.Remove(nBubble);
	}

	// A traffic car: its physical visual body, hung on a logic body by CreateInstance.
	private TrafficInstance CreateVehicle(int nIndex)
	{
		GameObject visual = new GameObject("TrafficVisual_" + nIndex);
		visual.layer = LayerMask.NameToLayer("Traffic");
		Rigidbody visualBody = visual.AddComponent<Rigidbody>();
		visualBody.mass = 1200f;
		BoxCollider box = visual.AddComponent<BoxCollider>();
		box.size = new Vector3(2f, 1.5f, 4.5f);
		box.center = new Vector3(0f, 0.75f, 0f);
		visual.AddComponent<FixedJoint>();
		TrafficVisual trafficVisual = visual.AddComponent<TrafficVisual>();
		trafficVisual.frontWheels = new Transform[] { AddChild(visual, "Wheel_FL", -0.8f, 1.3f), AddChild(visual, "Wheel_FR", 0.8f, 1.3f) };
		trafficVisual.backWheels = new Transform[] { AddChild(visual, "Wheel_RL", -0.8f, -1.3f), AddChild(visual, "Wheel_RR", 0.8f, -1.3f) };
		trafficVisual.headLights = new GameObject[] { AddChild(visual, "HeadLights", 0f, 2.2f).gameObject };
		trafficVisual.tailLights = new GameObject[] { AddChild(visual, "TailLights", 0f, -2.2f).gameObject };
		visual.AddComponent<TrafficCollider>();
		return CreateInstance("TrafficVehicle_" + nIndex, visual);
	}

	// The logic body of a traffic vehicle with its visual (TrafficVisual, TrafficCollider, joint)
	// hung on it, both parked until placed.
	private TrafficInstance CreateInstance(string sName, GameObject visual)
	{
		GameObject logic = new GameObject(sName);
		Rigidbody logicBody = logic.AddComponent<Rigidbody>();
		logicBody.isKinematic = true;
		logicBody.useGravity = false;
		logic.AddComponent<AudioSource>();
		logic.AddComponent<TrafficSFX>();
		SimpleTrafficVehicle vehicle = logic.AddComponent<SimpleTrafficVehicle>();
		TrafficCollider trafficCollider = visual.GetComponent<TrafficCollider>();
		trafficCollider.vehicle = vehicle;
		trafficCollider.CollisionEnterEvent += OnTrafficCrash;

		TrafficInstance instance = new TrafficInstance();
		instance.visual = visual;
		vehicle.SetInstance(this, instance);

		logic.SetActiveRecursively(false);
		visual.SetActiveRecursively(false);
		return instance;
	}

	private static Transform AddChild(GameObject parent, string name, float x, float z)
	{
		Transform child = new GameObject(name).transform;
		child.parent = parent.transform;
		child.localPosition = new Vector3(x, 0.35f, z);
		child.localRotation = Quaternion.identity;
		return child;
	}

	// A crashed car stops where it is until it is placed again.
	private void OnTrafficCrash(TrafficVehicleBase vehicle)
	{
		TrafficInstance instance = vehicle.GetInstance();
		if (instance != null)
			instance.SetFlag(TrafficInstance.StateFlag.Stopped, true);
	}
}
