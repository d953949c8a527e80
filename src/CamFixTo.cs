/*
 * Copies Pos's world position and rotation onto this object every LateUpdate, after Update-time
 * movement, while Pos is set.
 */
using UnityEngine;

public class CamFixTo : MonoBehaviour
{
    public Transform Pos;

    private void LateUpdate()
    {
        if (this.Pos)
        {
            base.transform.position = this.Pos.transform.position;
            base.transform.rotation = this.Pos.transform.rotation;
        }
    }
}
