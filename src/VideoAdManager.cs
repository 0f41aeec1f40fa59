using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Starts Unity Ads. Kept across scenes and created on first use; ads are then shown through
/// Advertisement by zone.
/// </summary>
public class VideoAdManager : MonoBehaviour {
	// The game's id on the ad service.
	public const string GAME_ID = "0000000";

	static VideoAdManager instance;

	public static VideoAdManager Instance {
		get {
			if (instance == null) {
				instance = new GameObject("VideoAdManager").AddComponent<VideoAdManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Starts the ad service once; later calls do nothing.
	/// </summary>
	public void Init()
	{
		if (!Advertisement.isInitialized) {
			Advertisement.Initialize(GAME_ID, Constants.IsTestBuild);
		}
	}
}
