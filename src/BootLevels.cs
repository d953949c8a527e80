using UnityEngine;

/// <summary>
/// What the scene files of the boot levels hold: the intro video, the logos, the trailer and the
/// loading screen, in their plainest form (blank movies, no art); and the debug level of the memory
/// tracker.
/// </summary>
public static class BootLevels
{
	/// <summary>
	/// The length of the blank intro and trailer movies, in seconds.
	/// </summary>
	const float MOVIE_SECONDS = 3.0f;

	/// <summary>
	/// The main camera with the audio listener and its two sources (ambiance, then SFX), as every
	/// level has it.
	/// </summary>
	public static GameObject AddCamera()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<AudioSource>();
		camera.AddComponent<AudioSource>();
		return camera;
	}

	public static void BuildIntro()
	{
		AddCamera();
		GameObject video = new GameObject("VideoPlayer");
		VideoPlayer player = video.AddComponent<VideoPlayer>();
		player.m_video = new MovieTexture();
		player.m_video.duration = MOVIE_SECONDS;
		player.m_sound = video.AddComponent<AudioSource>();
		player.m_sound.clip = new AudioClip();
	}

	public static void BuildLogos()
	{
		AddCamera();
		GameObject logos = new GameObject("Logos");
		logos.AddComponent<Logos>().m_sprites = new Sprite[0];
	}

	public static void BuildTrailer()
	{
		AddCamera();
		GameObject video = new GameObject("VideoPlayerTrailer");
		VideoPlayerTrailer player = video.AddComponent<VideoPlayerTrailer>();
		player.m_video = new MovieTexture();
		player.m_video.duration = MOVIE_SECONDS;
		player.m_sound = video.AddComponent<AudioSource>();
		player.m_sound.clip = new AudioClip();
	}

	/// <summary>
	/// The loading screen: the gauge, the translated loading text and the fader, under the object
	/// that Loading shows and hides.
	/// </summary>
	public static void BuildLoading()
	{
		AddCamera();
		GameObject screen = new GameObject("Loading");
		Loading loading = screen.AddComponent<Loading>();

		GameObject gauge = AddChild(screen, "LoadingGauge");
		loading.m_slider = gauge.AddComponent<UISlider>();

		GameObject text = AddChild(screen, "LoadingText");
		text.AddComponent<SpriteText>();
		text.AddComponent<TranslationScript>();

		AddChild(screen, "Fader").AddComponent<PackedSprite>();
	}

	public static void BuildMemoryTracker()
	{
		AddCamera();
		new GameObject("MemoryTrackerControl").AddComponent<MemoryTrackerControl>();
	}

	public static GameObject AddChild(GameObject parent, string sName)
	{
		GameObject child = new GameObject(sName);
		child.transform.parent = parent.transform;
		return child;
	}
}
