using UnityEngine;
using System.Collections;

public class LevelLoader : MonoBehaviour
{
	// Name of the next scene.
	public string levelName = "menu";
	
	
	void Start ()
	{
		// One shot call of OnLevelWasLoaded... 
		// At first loading, LoadLevelResources get called before other scripts setup...
		// So we need to call it 'manually'
		levelName = "menu";
		OnLevelWasLoaded(0);
	}
	
	
	void OnLevelWasLoaded(int nLevel)
	{
		// Once a real scene is reached, the loading gauge is told to finish and fade out.
		if(Application.loadedLevelName != "Loading" && Application.loadedLevelName != "Race")
		{
			GameSingleton gameSingleton = GameSingleton.Instance;
			if(gameSingleton.loading!=null)
				gameSingleton.loading.StopLoading();
		}
		
		// Without a requested scene, go to the Race scene.
		if(string.IsNullOrEmpty(levelName))
		{
			levelName = "Race";
		}
		
		// In multiplayer races the load is not started here; NetworkLoadLevel starts it instead.
		if(GameSingleton.Instance.context.raceMode != RaceMode.Multi || levelName == "menu")
		{
			// If the current scene is Loading, load the next scene.
			if (Application.loadedLevelName == "Loading" && !string.IsNullOrEmpty(levelName))
			{
				StartCoroutine(DoLoadLevel(levelName));
			}
		}
	}
	
	IEnumerator DoLoadLevel(string sLevelName)
	{
		GameSingleton gameSingleton = GameSingleton.Instance;
		GameContext context = gameSingleton.context;
		if(gameSingleton.loading!=null)
			gameSingleton.loading.StartLoading();
		
		if (Application.loadedLevelName == "Loading" && context.bIsInDeconnection == false)
		{
			TranslationScript transText = GameObject.Find( "LoadingText").GetComponent<TranslationScript>();
			if(transText!=null)
				transText.TextID = "str_hud_load";
		}
		
		if (Application.loadedLevelName == "Loading" && context.bIsInDeconnection == true)
		{
			TranslationScript transText = GameObject.Find( "LoadingText").GetComponent<TranslationScript>();
			if(transText!=null)
				transText.TextID = "str_net_disconnect";
			// Keeps the disconnect message visible for half a second before loading.
			yield return new WaitForSeconds(0.5f);
			context.bIsInDeconnection = false;
		}
		
		// Load the scene.
        GameSingleton.Instance.Cleanup();
		
		yield return StartCoroutine(AssetHolder.get().ReleaseLoadedResourcesAsync());

		// Cleared before loading so the next OnLevelWasLoaded falls back to "Race" unless a caller
		// sets a new name.
		levelName = string.Empty;
		
		yield return null;
		
		yield return Application.LoadLevelAsync(sLevelName);
	}

	
	// Other scripts can call this method to ask to display "Loading" and then load levelName
    public IEnumerator NetworkLoadLevel()
    {
        if (string.IsNullOrEmpty(levelName))
        {
            Debug.LogError("NetworkLoadLevel : this.levelName is null or empty !!!");
		}
		// If the current scene is Loading, load the next scene.
		if (Application.loadedLevelName == "Loading" && !string.IsNullOrEmpty(levelName))
		{
			yield return StartCoroutine(DoLoadLevel(levelName));
		}
    }
}
