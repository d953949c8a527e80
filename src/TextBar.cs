/*
 * Slides a text strip vertically between a hidden and a visible Y with a cosine ease, and passes
 * text through to a TextLine. SetVisible starts at most one slide at a time. ForceHidden cancels
 * any running slide and snaps the strip hidden.
 */
using UnityEngine;
using System.Collections;

public class TextBar : MonoBehaviour {
	public float m_fHiddenY = -96.0f;
	public float m_fVisibleY = 60.0f;
	public float m_fTransitionDuration = 0.5f;
	
	public float m_fLocalZ = 10.0f;
	
	private bool m_bTransitionning = false;
	private bool m_bIsVisible = false;
	
	public TextLine m_TextLine;
	
	// Use this for initialization
	void Start() {
		transform.localPosition = new Vector3(transform.localPosition.x, m_fHiddenY, m_fLocalZ);
	}
	
	// Update is called once per frame
	void Update() {
	}
	
	public void SetText(string text) {
		m_TextLine.SetText(text);
	}
	
	public void SetVisible(bool bVisible) {
		if (!m_bTransitionning)
		{
			if (bVisible != m_bIsVisible)
			{
				// A request made while a slide runs, or one that matches the current state, is
				// dropped rather than queued.
				StartCoroutine(YSlide(bVisible));
			}
		}
	}
	
	protected IEnumerator YSlide(bool bVisible) {
		m_bTransitionning = true;
		
		float fTransitionRatio = 0.0f;
		float fStartY = m_bIsVisible ? m_fVisibleY : m_fHiddenY;
		float fEndY = bVisible ? m_fVisibleY : m_fHiddenY;
		while(fTransitionRatio < 1.0)
		{
			fTransitionRatio = Mathf.Clamp01(fTransitionRatio + Time.deltaTime / m_fTransitionDuration);
			// Cosine ease: ratio 0 gives 0, 0.5 gives 0.5 and 1 gives 1, so the strip moves slowly
			// at both ends.
			float fLerpParam = 0.5f - Mathf.Cos(fTransitionRatio * Mathf.PI) / 2.0f;
			transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Lerp(fStartY, fEndY, fLerpParam), m_fLocalZ);
			yield return null;
		}		
		transform.localPosition = new Vector3(transform.localPosition.x, fEndY, m_fLocalZ);
		m_bIsVisible = bVisible;
		
		m_bTransitionning = false;
	}
	
	public bool isTransitionning() {
		return m_bTransitionning;
	}
	
	public void ForceHidden() {
		// Stopping the coroutine skips the end of YSlide, so the transition flag has to be cleared
		// here by hand.
		StopAllCoroutines();
		m_bTransitionning = false;
		m_bIsVisible = false;
		transform.localPosition = new Vector3(transform.localPosition.x, m_fHiddenY, m_fLocalZ);
	}
}
