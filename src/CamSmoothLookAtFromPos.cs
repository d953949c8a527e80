/*
 * Keeps the camera turning toward the target's center of mass. It places the camera positionY
 * above pos and positionZ along its own freshly turned forward, so with the default -10 it sits
 * ten units back from pos, roughly on the line toward the target.
 */
using UnityEngine;

public class CamSmoothLookAtFromPos : MonoBehaviour
{
    public Transform pos;
    public Transform target;
    public float damping = 6f;
    public float positionZ = -10f;
    public float positionY = 2f;

    private void LateUpdate()
    {
        if (this.target)
        {
            Vector3 worldCenterOfMass;
            if (this.target.rigidbody)
            {
                worldCenterOfMass = this.target.rigidbody.worldCenterOfMass;
            }
            else
            {
                worldCenterOfMass = this.target.position;
            }
            Quaternion wantedRotation = Quaternion.LookRotation(worldCenterOfMass - base.transform.position);
            base.transform.rotation = Quaternion.Slerp(base.transform.rotation, wantedRotation, Time.deltaTime * this.damping);
            if (this.pos)
            {
                // Uses the forward just set, so each frame the placement follows the rotation.
                base.transform.position = ((this.pos.transform.position + (Vector3.up * this.positionY)) + (base.transform.forward * this.positionZ));
            }
        }
    }

    private void Start()
    {
        if (base.rigidbody)
        {
            base.rigidbody.freezeRotation = true;
        }
    }
}
