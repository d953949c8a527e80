using UnityEngine;
using System.Collections;

public class Logos : MonoBehaviour {

	public Sprite[] m_sprites;
	public bool m_bIsPartnerLogo = false;
	public string m_sNextScene = "VideoPCTrailer";
	public string m_sNextScene_iOS = "VideoIOSTrailer";

	private IEnumerator Start () {
		GameContext gameCtx = GameSingleton.Instance.context;
		while (gameCtx.IsSaveDataLoaded () == false) {
			yield return new WaitForEndOfFrame ();
		}
		if (lwBuildSettings.IsPartnerBuild () == false) {
			LoadNextScene ();
		} else {
			StartCoroutine (ShowLogos (3.0f));
		}
	}

	private IEnumerator ShowLogos (float fDelay) {
		for (int i = 0; i < m_sprites.Length; ++i) {
			Sprite sp = m_sprites[i];
			sp.renderer.enabled = false;
		}

		int nSpriteCount = m_sprites.Length;
		for (int i = 0; i < nSpriteCount; ++i) {
			Sprite sp = m_sprites[i];
			if(m_bIsPartnerLogo)
				yield return StartCoroutine(lwTools.LoadTextureFromExternal(sp,"LogoPartner",string.Empty));
			sp.renderer.enabled = true;
			float fTime = 0;
			while(fTime < fDelay) {
				if(Input.GetMouseButtonDown(0)) {
					fTime = fDelay;
				}

				fTime += Time.deltaTime;
				yield return null;
			}
			if (i < nSpriteCount - 1) {
				sp.renderer.enabled = false;
			}
		}
								
		LoadNextScene();
	}

	private void LoadNextScene () 	{
		GameContext gameCtx = GameSingleton.Instance.context;
		if (gameCtx != null) {			
			string sNextScene = m_sNextScene;
			#if UNITY_IPHONE
			sNextScene = m_sNextScene_iOS;
#endif
			Application.LoadLevel(sNextScene);
		}	
	}
}
