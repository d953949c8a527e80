using UnityEngine;
using UnitySteer.Helpers;

/// <summary>
/// Radar of a steering AI in traffic. The AIs steer only along their lane and inside the road,
/// so it senses nothing.
/// </summary>
public class TrafficRadar : MonoBehaviour, IRadar
{
}
