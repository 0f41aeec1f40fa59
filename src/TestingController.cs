/*
 * Debug button handlers that trigger test notifications, wipe saved preferences or cached asset
 * bundles, force a failing server request, initialize and show video ads, and set both energy
 * values to zero or to their maximums. Each handler acts directly, with no confirmation step.
 */
using UnityEngine;
using UniRx;

public class TestingController : MonoBehaviour {
	public void TestNotificationButtonClick()
	{
		TestNotification();
	}

	void TestNotification()
	{
		NotificationController.SetTestNotifications();
	}

	public void ClearPlayerPrefsButtonClick()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		MessageControllerNew.ShowMessage ("PlayerPrefs Cleared.", MessageControllerNew.Type.AutoClose);
	}

	public void ShowNetworkErrorButtonClick()
	{
		WWWForm request = new WWWForm();
		// Posts an empty form to a path that does not exist so the request fails, which exercises
		// network error handling.
		BgServer.CreatePost ("non_existant_path", request, null, true).Subscribe ();
	}

	public void InitVideoAdsButtonClick()
	{
		VideoAdManager.Instance.Init();
	}

	public void PlayUnityVideoAdsButtonClick()
	{
		//debug specific zone init
		VideoAdManager.Instance.Init(); //re-init if not from splash
		UnityEngine.Advertisements.Advertisement.Show("defaultVideoAndPictureZone");
	}

	public void PlayVungleVideoAdsButtonClick()
	{
	}
	
	public void SetZeroFuelButtonClick()
	{
		GameState.me.SetExploreEnergy(0);
		GameState.me.SetPVPEnergy(0);
	}

	public void SetFullFuelButtonClick()
	{
		GameState.me.SetExploreEnergy(GameState.me.maxEnergy);
		GameState.me.SetPVPEnergy(GameState.me.maxEnergyPvp);
	}

	public void ClearAssetBundlesButtonClick()
	{
		// Clearing cached bundles alone does not restart preloading; as the message says, player
		// prefs must also be cleared.
		Caching.CleanCache ();
		MessageControllerNew.ShowMessage ("Asset bundles Cleared. Clear Player Prefs also if want to trigger preload downloading.", MessageControllerNew.Type.AutoClose);
	}

}
