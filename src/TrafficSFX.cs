using UnityEngine;

/// <summary>
/// Klaxon of a traffic car, played from its AudioSource.
/// </summary>
public class TrafficSFX : MonoBehaviour
{
	public AudioClip klaxon;

	private AudioSource m_source;

	void Awake()
	{
		m_source = GetComponent<AudioSource>();
	}

	public void PlayKlaxon()
	{
		if (m_source == null || m_source.isPlaying)
			return;
		if (klaxon != null)
			m_source.clip = klaxon;
		m_source.Play();
	}

	public void StopKlaxon()
	{
		if (m_source != null)
			m_source.Stop();
	}
}
