using UnityEngine;

/// <summary>
/// The sound player that lives across scenes. Volumes are kept in PlayerPrefs. The first use
/// creates it when no scene holds one. No sound plays here.
/// </summary>
public class AudioManager : MonoBehaviour
{
	const string BGM_VOLUME_KEY = "bgm_volume";
	const string SFX_VOLUME_KEY = "sfx_volume";
	// The volumes the sound toggle turns on.
	const float DEFAULT_BGM_VOLUME = 0.3f;
	const float DEFAULT_SFX_VOLUME = 1f;

	static AudioManager instance;

	public static AudioManager current
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("AudioManager").AddComponent<AudioManager>();
			}
			return instance;
		}
	}

	// Read from PlayerPrefs in Awake; set_*_volume saves at once, and a value written straight to
	// the field is saved at the end of that frame.
	public float bgm_volume = DEFAULT_BGM_VOLUME;
	public float sfx_volume = DEFAULT_SFX_VOLUME;
	private float savedBgmVolume;
	private float savedSfxVolume;

	void Awake()
	{
		// A second one (a scene that also holds it) gives way to the one already kept.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		bgm_volume = savedBgmVolume = PlayerPrefs.GetFloat(BGM_VOLUME_KEY, DEFAULT_BGM_VOLUME);
		sfx_volume = savedSfxVolume = PlayerPrefs.GetFloat(SFX_VOLUME_KEY, DEFAULT_SFX_VOLUME);
	}

	void LateUpdate()
	{
		SaveVolumes();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			SaveVolumes();
		}
	}

	private void SaveVolumes()
	{
		if (bgm_volume == savedBgmVolume && sfx_volume == savedSfxVolume) return;
		bgm_volume = savedBgmVolume = Mathf.Clamp01(bgm_volume);
		sfx_volume = savedSfxVolume = Mathf.Clamp01(sfx_volume);
		PlayerPrefs.SetFloat(BGM_VOLUME_KEY, bgm_volume);
		PlayerPrefs.SetFloat(SFX_VOLUME_KEY, sfx_volume);
		PlayerPrefs.Save();
	}

	public void set_bgm_volume(float volume)
	{
		bgm_volume = volume;
		SaveVolumes();
	}

	public void set_sfx_volume(float volume)
	{
		sfx_volume = volume;
		SaveVolumes();
	}

	public void play_bgm(string track, bool loop)
	{
	}

	public void stop_bgm()
	{
	}

	public void play_sfx(string clip, bool loop = false)
	{
	}
}
