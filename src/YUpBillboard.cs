/*
 * Each frame, turns this object upright on the horizontal plane so its forward axis points away
 * from the camera.
 */
using UnityEngine;

public class YUpBillboard : MonoBehaviour {
	public Transform m_Camera;
	
	// Update is called once per frame
	void Update () {
		if(m_Camera != null) {
			Vector3 newCameraPos = m_Camera.position;
			newCameraPos.y = transform.position.y;
			Vector3 newDir = transform.position - newCameraPos;
			transform.rotation = Quaternion.LookRotation(newDir, Vector3.up);
		}
	}
}
