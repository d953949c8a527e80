using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour
{
	public UISlider m_slider;

	bool m_bUpdateLoadingGauge = false;
	
	void Awake()
	{
		// The Loading object must stay inactive, until handled by the LevelLoader.
		GameSingleton.Instance.loading = this;
		gameObject.SetActiveRecursively(false);
	}
	
	public void StartLoading()
	{
		// Without a slider the screen stays hidden.
		if(m_slider != null)
		{
			gameObject.SetActiveRecursively(true);
			StartCoroutine(UpdateLoadingGauge(m_slider));
		}
	}
	
	void Update()
	{
		if (Input.GetKey(KeyCode.Escape))
		{
			return;
		}
	}
	
	/// <summary>
	/// Only ends the open-ended phase; the fill to 1 and the fade-out follow in the coroutine.
	/// </summary>
	public void StopLoading()
	{
		m_bUpdateLoadingGauge = false;
	}
	
	IEnumerator UpdateLoadingGauge(UISlider slider)
	{
		slider.Value = 0.0f;
		m_bUpdateLoadingGauge = true;
		
		float 	fTime 		= 0.0f;
		float 	fNextTime 	= 1.0f;
		float 	fValueMin 	= 0.0f;
		float 	fValueMax 	= 0.5f;
		
		while (m_bUpdateLoadingGauge)
		{
			// Each second the remaining gap to 1 is halved: the targets go 0.5, 0.75, 0.875 and so
			// on, so the gauge approaches 1 without reaching it.
			if(fTime > fNextTime)
			{
				fTime -= fNextTime;
				fValueMin = fValueMax;
				fValueMax = (1.0f + fValueMax)*0.5f;
			}
			// fTime can go slightly past fNextTime for one frame, so the ratio may exceed 1, and
			// Lerp clamps it.
			slider.Value = Mathf.Lerp(fValueMin, fValueMax, fTime/fNextTime);
			fTime += Time.deltaTime;
			yield return null;
		}
		
		// After StopLoading, fills from the current value to 1 over 0.5 s, then fades out over the
		// same 0.5 s.
		fTime 		= 0;
		fValueMin  	= slider.Value;
		fNextTime 	= 0.5f;
		while (fTime < fNextTime)
		{
			slider.Value = Mathf.Lerp(fValueMin, 1.0f, fTime/fNextTime);
			fTime += Time.deltaTime;
			yield return null;
		}
		slider.Value = 1.0f;
		
		StartCoroutine(FadeOut(fNextTime));
	}
		
	IEnumerator FadeIn(float fDelay)
	{
		// Get all the Controls associated with the splash screen
        PackedSprite[] 	spriteArray  		= transform.GetComponentsInChildren<PackedSprite>();
        SpriteText[] 	textArray 			= transform.GetComponentsInChildren<SpriteText>();
		
        // Set the alpha to 0
        ChangeAlpha(spriteArray, textArray, m_slider, 0.0f, true);
		
		// Waits one frame so the zero alpha is shown before the ramp starts.
		yield return null;

		// Cross fade during delay the alpha of the splash screen controls
		float fTime = 0.0f;
        while (fTime < fDelay)
        {
            // Calculate the alpha from 0 - 1
            float fAlpha = fTime / fDelay;
			
            // Apply the alpha
            ChangeAlpha(spriteArray, textArray, m_slider, fAlpha, true);
			
            // Increment the fade alpha
            fTime += Time.deltaTime;
            yield return null;
        }

        // Apply an alpha of 1
        ChangeAlpha(spriteArray, textArray, m_slider, 1.0f, true);
	}
	
	private IEnumerator FadeOut(float fDelay)
	{
        // Get all the Controls associated with the splash screen
        PackedSprite[] 	spriteArray  		= transform.GetComponentsInChildren<PackedSprite>();
        SpriteText[] 	textArray 			= transform.GetComponentsInChildren<SpriteText>();

        // Set the alpha to 1
        ChangeAlpha(spriteArray, textArray, m_slider, 1.0f, false);

		yield return null;

        // Cross fade during delay the alpha of the splash screen controls
        float fTime = 0.0f;
        while (fTime < fDelay)
        {
            // Calculate the alpha from 1 - 0
            float fAlpha = 1.0f - (fTime / fDelay);
			
            // Apply the alpha
            ChangeAlpha(spriteArray, textArray, m_slider, fAlpha, false);
			
            // Increment the fade alpha
            fTime += Time.deltaTime;
            yield return null;
        }
		
		
		// Hide the loading screen
		gameObject.SetActiveRecursively(false);
		
        // Restore an alpha of 1
        ChangeAlpha(spriteArray, textArray, m_slider, 1.0f, false);
	}

    private void ChangeAlpha(PackedSprite[] spriteArray, SpriteText[] textArray, UISlider slider, float fAlpha, bool bFadeIn)
    {
        // Process each Control
        foreach(PackedSprite control in spriteArray)
        {
            // During a fade-in a sprite named "Fader" keeps its alpha; during a fade-out it fades
            // with the rest.
            if (bFadeIn == false || control.name != "Fader")
            {
                ChangeAlpha(control, fAlpha);
            }
        }

        // Process each Control
        foreach (SpriteText control in textArray)
        {
            ChangeAlpha(control, fAlpha);
        }

        // Uses the m_slider field, not the slider parameter.
        ChangeAlpha(m_slider, fAlpha);
    }

    private void ChangeAlpha(SpriteText st, float fAlpha)
    {
        if(st != null)
        {
            
            // Change the color alpha
            Color color      = st.Color;
            color.a          = fAlpha;
            st.SetColor(color);
        }
    }

    private void ChangeAlpha(PackedSprite ps, float fAlpha)
    {
        if (ps != null)
        {
            
            // Change the color alpha
            Color color = ps.Color;
            color.a = fAlpha;
            ps.SetColor(color);
        }
    }

    private void ChangeAlpha(UISlider slider, float fAlpha)
    {
        if(slider != null)
        {
            // Change the color alpha
            Color color = slider.Color;
            color.a = fAlpha;
            slider.SetColor(color);
        }
    }
}
