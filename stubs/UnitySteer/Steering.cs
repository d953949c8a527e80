// Stand-in for the UnitySteer library's Steering base class (UnitySteer.Behaviors), written for this game's scripts.
using UnityEngine;

namespace UnitySteer.Behaviors
{
	// One steering behaviour on a vehicle's GameObject. Each fixed step the AutonomousVehicle sums
	// WeighedForce of its enabled behaviours.
	public abstract class Steering : MonoBehaviour
	{
		[SerializeField]
		float _weight = 1f;

		Vehicle _vehicle;

		public Vehicle Vehicle
		{
			get
			{
				if (_vehicle == null) _vehicle = GetComponent<Vehicle>();
				return _vehicle;
			}
		}

		public Vector3 WeighedForce
		{
			get { return Vehicle == null ? Vector3.zero : CalculateForce() * _weight; }
		}

		protected abstract Vector3 CalculateForce();
	}
}
