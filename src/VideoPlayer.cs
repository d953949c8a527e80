/*
 * Plays a movie texture and its audio on start, scaled to the camera aspect. A left click stops
 * it, and once the movie is not playing the Logos scene is loaded.
 */
using UnityEngine;

public class VideoPlayer : MonoBehaviour {
	public MovieTexture		m_video;		
	public AudioSource		m_sound;		
	
	// Use this for initialization
	void Start () 
	{
		PlayVideo();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (IsPlayingVideo())
		{
			if( Input.GetMouseButtonDown(0)){
				StopVideo();
			}
		}
		else
		{
			// With no movie assigned, IsPlayingVideo returns false, so this runs on the first
			// frame.
			Application.LoadLevel("Logos");
		}
	}
	
	public void PlayVideo()
	{
		if(m_video	!= null)
		{
			transform.localScale = new Vector3(Camera.main.aspect, 1.0f, 1.0f);
			m_video.Play();
		}
		if(m_sound != null)
		{
			m_sound.Play();
		}
	}
	
	public bool IsPlayingVideo()
	{
		if (m_video	!= null)
		{
			return m_video.isPlaying;
		}
		return false;
	}
	
	public void StopVideo()
	{
		if (m_video	!= null)
		{
			m_video.Stop ();
		}
		if(m_sound != null)
		{
			m_sound.Stop();
		}
	}
}
