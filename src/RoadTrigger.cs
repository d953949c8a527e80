/*
 * Turns the attached BoxCollider into a fixed trigger on the "RoadTrigger" layer and passes car
 * entries and exits to subscribers. A collider counts only when its parent has an lwCar_Gameplay
 * that is not used in a cut scene. Each event gets the car and the car's kinematic velocity
 * projected on the trigger's forward axis, so the sign gives the crossing direction.
 */
using UnityEngine;

/// <summary>
/// Road trigger. Permit to activate some objects when a car/player enter
/// </summary>
[AddComponentMenu("Crazy Cars/Road/Road Trigger")]
[RequireComponent (typeof(BoxCollider), typeof(Rigidbody))]
public class RoadTrigger : MonoBehaviour {
	public BoxCollider boxTrigger;
	/// <summary>
	/// fDotProduct is a signed speed along transform.forward: positive moving forward, negative
	/// moving backward.
	/// </summary>
	public delegate void TriggerEnterDelegate(Object triggering, float fDotProduct);
	public delegate void TriggerExitDelegate(Object triggering, float fDotProduct);
	public event TriggerEnterDelegate TriggerEnterEvent;
	public event TriggerExitDelegate TriggerExitEvent;

	void Awake()
	{
		Rigidbody rigidBody = rigidbody;
		// Kinematic and without gravity, so physics never moves the trigger.
		rigidBody.isKinematic = true;
		rigidBody.useGravity = false;
		boxTrigger = GetComponent<BoxCollider>();
		boxTrigger.isTrigger = true;
		// The "RoadTrigger" layer must be defined in the project's layer settings.
		gameObject.layer = LayerMask.NameToLayer("RoadTrigger");
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (TriggerEnterEvent == null)
			return;

		// Only the collider's direct parent is searched for the car, so colliders without a parent
		// are ignored.
		Transform parentTransform = other.transform.parent;
		if (parentTransform == null)
			return;

		lwCar_Gameplay car = parentTransform.GetComponent<lwCar_Gameplay>();
		if (!car || car.bUsedInCutScene)
			return;

		// For example, a velocity of (0,0,20) against a forward of (0,0,1) gives 20; the same car
		// reversing gives -20.
		float fKinematicScalarVel = Vector3.Dot(car.kinematicVelocity, transform.forward);
		TriggerEnterEvent(car, fKinematicScalarVel);
	}

	void OnTriggerExit(Collider other)
	{
		if (TriggerExitEvent == null)
			return;

		Transform parentTransform = other.transform.parent;
		if (parentTransform == null)
			return;

		lwCar_Gameplay car = parentTransform.GetComponent<lwCar_Gameplay>();
		if (!car || car.bUsedInCutScene)
			return;

		float fKinematicScalarVel = Vector3.Dot(car.kinematicVelocity, transform.forward);
		TriggerExitEvent(car, fKinematicScalarVel);
	}

	// size of the trigger 
	public void UpdateTrigger(Vector3 center, float width, float height)
	{
		boxTrigger.center = center;
		// Width and height are padded by 2 units each, and the depth is fixed at 3. For example,
		// width 10 and height 5 give a size of (12,7,3).
		boxTrigger.size = new Vector3(width +2, height +2, 3);
	}
}
