using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MemoryTrackerControl : MonoBehaviour
{
    /// <summary>
    /// True hides the buttons; the coroutine sets it false to show them and waits until a button
    /// sets it true again.
    /// </summary>
    bool m_bSkipToLoadingScreen = true; // Cf.Start(), to be handled by Coroutine

	void Start ()
	{
        StartCoroutine(CleanupAndWaitSkip());
	}

    IEnumerator CleanupAndWaitSkip()
    {
        // to be handled by Coroutine
        m_bSkipToLoadingScreen = true;
        

        // This script is executed as the container of all main script,
        // it is needed to clean the references of objects inside scripts
        GameSingleton ExistingGameSingleton = (GameSingleton) FindObjectOfType(typeof(GameSingleton));
        
        // This cleaning action should be added in Cleanup method of all needed objects.
        if(ExistingGameSingleton != null)
        {
            // Clears references held by the existing singleton before resources are released, so
            // those objects can be freed.
            ExistingGameSingleton.Cleanup();
        }
        
        // Try to destroy Loaded Resources
        yield return StartCoroutine(AssetHolder.get().ReleaseLoadedResourcesAsync());
 
	
        m_bSkipToLoadingScreen = false;
        
        // DIRTY, it seems that all script must initialize after Release...
        while(!m_bSkipToLoadingScreen)
        {
            yield return null;
        }
        // Reached only after ProceedToLoading sets the flag back to true.
        yield return Application.LoadLevelAsync("Loading");
    }   
    
    void OnGUI()
    {
        if (m_bSkipToLoadingScreen != true)
        {
            GUILayout.BeginVertical();
            {
            	if(GUILayout.Button("MemoryTracker snapshot"))
                {
                	MemoryTracker.SnapshotReferenceMemoryState();
                }
                if (GUILayout.Button("MemoryTracker compare"))
                {
                    MemoryTracker.CompareMemoryStateToSnapshot();
                }
                
               	if (GUILayout.Button("Access GameSingleton"))
				{
                    // Reading through Instance creates the singleton if none exists.
                    string exist = GameSingleton.Instance.gameObject.name;
                    Debug.Log(exist);
				}
				
				if (GUILayout.Button("Access AssetHolder"))
				{
                    string exist = AssetHolder.get().name;
                    Debug.Log(exist);
				}
				
				if (GUILayout.Button("ProceedToLoading"))
				{
					m_bSkipToLoadingScreen = true;
				}
            }
            GUILayout.EndVertical();
        }
	}
}
