/*
 * Shows a localized string on a child SpriteText, looked up by text ID in lwLangManager, and
 * refreshes it each time the manager calls its language-changed delegate. Start waits for the
 * manager to finish loading before it finds the SpriteText and subscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Crazy Cars/Lang/Translation Script")]
public class TranslationScript : MonoBehaviour
{
	[SerializeField] 
	string m_sTextID = "str_none";
		
	public string TextID 
	{
        get    {
                return m_sTextID;
        }
        set    {
				// Null, empty and unchanged IDs are ignored. Before Start has found the
				// SpriteText, only the ID is stored, and Start applies it.
				if(!string.IsNullOrEmpty(value) && m_sTextID != value){
					m_sTextID = value;
					UpdateText();	
				}
        }
	}
		
	SpriteText m_spriteText;
		
	IEnumerator Start ()
	{
		while(!lwLangManager.GetInstance().IsInitialized) {
			yield return new WaitForEndOfFrame();
		}
		m_spriteText = GetComponentInChildren<SpriteText>();
		if (m_spriteText == null)
		{
			Debug.Log("## TranslationScript ## spriteText not set in " + this.name, this);
		}
		lwLangManager.GetInstance().AddLanguageChangedDelegate(LanguageChangeDelegate);
		if(string.IsNullOrEmpty(m_sTextID))
		{
			Debug.Log("## TranslationScript ## TextId not set in " + this.name, this);
		}
		else
		{
			string sTest = lwLangManager.GetInstance().GetString(m_sTextID);
			
			// GetString returns an empty string for an unknown ID, which is how a bad ID is
			// detected here.
			if(sTest == string.Empty)
			{
				Debug.Log("## TranslationScript ## Wrong textId in " + this.name, this);
			}
		}
		
		UpdateText();
	}

	void OnDestroy()
	{
		// The delegate is removed from the manager while it exists; none is made for it when the
		// game quits.
		if(lwLangManager.HasInstance)
		{
			lwLangManager.GetInstance().RemoveLanguageChangedDelegate(LanguageChangeDelegate);
		}
	}
		
	void LanguageChangeDelegate ()
	{
		UpdateText();
	}

	public void UpdateText ()
	{
		string sText = lwLangManager.GetInstance().GetString(m_sTextID);
		if (sText != null && m_spriteText != null)
		{
			m_spriteText.Text = sText;
		}
	}
}
