using UnityEngine;

/// <class>
///
///     This is the root of the singleton tree for the game. This singleton stores all the references to other singletons
///     and utility functions.
///
/// </class>
[RequireComponent(typeof(GameContext))]
[AddComponentMenu("Crazy Cars/Core/Game Singleton")]
public class GameSingleton : MonoBehaviour
{
    #region "Static functions"

    // Stores the instance of the singleton
    private static GameSingleton s_instance = null;

    /// <summary>
    ///     Gets the instance of the GameSingleton class.
    /// </summary>
    public static GameSingleton Instance
    {
        // Returns the instance of the class
        get
        {
            // Create and register the Singleton
            GameObject sObject = null;
            // The lookup runs only while no instance is cached, so after the first access every
            // call returns the same component without searching the scene.
            if (s_instance == null)
            {
                // Look for it
                sObject = GameObject.Find("GameSingleton");

                // Finding an existing object reuses it, and the GameSingleton it already holds.
                if (sObject == null)
                {
                    // Create the game object
                    sObject = new GameObject("GameSingleton");
                }

                // Add the game singleton...
                s_instance = sObject.GetComponent<GameSingleton>();
                if (s_instance == null)
                    s_instance = sObject.AddComponent<GameSingleton>();

                // Make sure we don't destroy on reload levels
                DontDestroyOnLoad(sObject);
            }

            return s_instance;
        }
    }

    #endregion

    public AssetHolder assetHolder { get; private set; }
    public GameConfig config { get; private set; }
    public GameContext context { get; private set; }

    public GameState gameState;
    public DynamicRoad dynamicRoad;
    public NeverEndingPath pathAdapter;
    public TrafficManager trafficManager;
    public TerrainInfos terrainInfos;
    public Loading loading; // the loading script of the current scene

    private void Awake()
    {
        // Quality levels above 3 allow shader LOD 400, level 3 allows 300, and everything below
        // falls back to 200.
        if (QualitySettings.GetQualityLevel() > 3)
        {
            Shader.globalMaximumLOD = 400;
        }
        else if (QualitySettings.GetQualityLevel() == 3)
        {
            Shader.globalMaximumLOD = 300;
        }
        else
        {
            Shader.globalMaximumLOD = 200;
        }

        // Get the the asset holder
        assetHolder = (AssetHolder) Resources.Load("AssetHolder", typeof (AssetHolder));

        // Get the game config
        config = (GameConfig) Resources.Load("GameConfig", typeof (GameConfig));

        // The context
        context = GetComponent<GameContext>();
    }

    private void Start()
    {

    }

    /// <summary>
    /// Clearing the static field lets the next Instance access create or find a fresh singleton
    /// instead of returning a destroyed one.
    /// </summary>
    private void OnDestroy()
    {
        assetHolder = null;
        config = null;
        context = null;

        gameState = null;

        dynamicRoad = null;
        pathAdapter = null;
        trafficManager = null;

        // Pointers to null
        s_instance = null;

        // Stop all coroutines
        StopAllCoroutines();
    }

    /// <summary>
    ///     Cleans up the game singleton.
    /// </summary>
    public void Cleanup()
    {
        // Destroy the game state
        if (gameState && gameState.gameObject)
        {
            // The whole game state object is destroyed, not just the component, and the reference
            // is cleared even when there was nothing to destroy.
            Destroy(gameState.gameObject);
        }
        gameState = null;
    }
}
