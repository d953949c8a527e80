using UnityEngine;

/// <summary>
/// s_Height is the orthographic half-height; s_Width is the matching half-width for the screen
/// aspect, e.g. size 384 at 1024x768 gives 512.
/// </summary>
[RequireComponent(typeof(Camera))]
public class Camera2D : MonoBehaviour {

	public static float s_Height = 384.0f;
	public static float s_Width = 512.0f;
	
	// Use this for initialization
	void Awake () {

		Camera camera = GetComponent<Camera>();
		s_Height = camera.orthographicSize;

		s_Width =(float)Screen.width / Screen.height * camera.orthographicSize;
	
	}

	// Use this for initialization
	void Start () {
		

	}
	
	// Update is called once per frame
	void Update () {
	}
}
