/*
 * Runs the preload scene, which makes sure every listed asset bundle is cached at its listed
 * version before the next build-index scene loads. Awake reads the bundle list and target version
 * from AssetBundleManager. Start restores the language and quality from PlayerPrefs and clears the
 * cache once for old installs. It then either shows the download prompt or moves straight on.
 * After Proceed, StartDownload queues only outdated bundles and starts up to five coroutines; each
 * completion starts one more pending bundle. Failed downloads and stalls count as "Skip" entries,
 * which move progress forward but stop the overall version from being saved.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;
using System.Collections.Generic;
using LocalizationPackage;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PreloadAssetBundlesController : MonoBehaviour
{
    public static PreloadAssetBundlesController current;
    private const int MAX_CONCURRENT_DOWNLOADS = 5;
    public int latestVersion;
    public GameObject filesProgressPanel;
    public GameObject soundPanel;
    public GameObject proceedPromptPanel;
    public Slider filesProgressBar;
    public Text filesProgressLabel;
    /// <summary>
    /// Shared bundle list; each entry under "bundles" holds a file name in "f" and a version string
    /// in "v".
    /// </summary>
    private static JSONClass assetsList;
    private string fileName;
    private int totalAssetCount;
    /// <summary>
    /// Number of bundles this run actually has to fetch; it is the denominator for the progress
    /// percentage and for the 80% check in Update.
    /// </summary>
    private int actualRequiredTotalAssetCount;
    /// <summary>
    /// Bundles queued but not yet started, keyed by lowercased name with their version; entries are
    /// removed as their coroutines start.
    /// </summary>
    private Dictionary<string, int> downloadList;
    /// <summary>
    /// Finished entries, including "Skip"-prefixed markers for failed downloads and stalls; only
    /// its count drives progress.
    /// </summary>
    private List<string> completedList;
    /// <summary>
    /// Reset at start and again on each completion, so Update measures time since the last progress
    /// rather than since the start.
    /// </summary>
    private float startDownloadTime;

    //primary panel
    public Text txtSound;
    public Text txtSoundInfo;
    public Text txtGameDataTitle;
    public Text txtExitButton;
    public Text txtProceedButton;
    public Text txtGameDataDescription;

    void Awake()
    {
        Screen.fullScreen = true;
        current = this;
        AssetBundleManager.InitAssetBundle();
        // The loops read assetsList["bundles"] at indices 0 to this count minus one.
        totalAssetCount = AssetBundleManager.bundlesHashTable.Count;
        assetsList = AssetBundleManager.assetsList;
        latestVersion = AssetBundleManager.latestVersion;
        soundPanel.SetActive(false);
        HideDownloadUI();
        // Creates completedList here, so Update can read its count before any download has
        // started.
        ResetProgress();
    }
    
    private void HideDownloadUI()
    {
        proceedPromptPanel.SetActive(false);
        filesProgressPanel.SetActive(false);
    }
    
    private void ShowDownloadUI()
    {
        proceedPromptPanel.SetActive(true);
        filesProgressPanel.SetActive(true);
    }

    void Start()
    {
        GameState.selectedLang = SystemLanguage.English;
        string lang = PlayerPrefs.GetString("Language", string.Empty);
        // With no saved language, selectedLang keeps the English default set above.
        if (lang == string.Empty)
        {
            if (Constants.SupportedLanguages.ContainsKey (Application.systemLanguage))
            {
            }
        }
        else
        {
            // The saved string is matched against the dictionary values; if nothing matches,
            // English stays selected.
            foreach (var l in Constants.SupportedLanguages)
            {
                if (l.Value == lang)
                {
                    GameState.selectedLang = l.Key;
                    break;
                }
            }
        }
        if (Constants.SupportedLanguages.ContainsKey(GameState.selectedLang))
        {
            Language.SwitchLanguage(Constants.SupportedLanguages [GameState.selectedLang]);
        }
                
            
        #region Image Quality
        GameState.GameQuality defaultQuality = GameState.GameQuality.Low;
        
        GameState.GameQuality selectedGameQuality = defaultQuality;
        //Try to load the last state
        try
        {
            // The stored int is cast straight to the enum; if reading fails, the error is logged
            // and Low is kept.
            selectedGameQuality = (GameState.GameQuality)PlayerPrefs.GetInt("quality", (int)defaultQuality);
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
        GameState.SetQuality(selectedGameQuality);
        #endregion

        #region assests checking
        //Check the cache version number
        int cacheClearVer = PlayerPrefs.GetInt("CacheClearVer", 0);
        Debug.Log("cacheClearVer: " + cacheClearVer);
        // A stored value of 0 (first run) or up to 186 clears the cache once; saving
        // PackageVersion afterwards stops later launches from clearing again.
        if (cacheClearVer <= 186)
        {
            ClearAssetBundleCache();
            PlayerPrefs.SetInt("CacheClearVer", Constants.PackageVersion);
            PlayerPrefs.Save();
        }

        // ClearAssetBundleCache deletes this key, so after a clear this reads 0 and the prompt
        // appears whenever latestVersion is above 0.
        int assetDownloaded = PlayerPrefs.GetInt("AssetDownloadVer", 0);
        if (assetDownloaded < latestVersion)
        {
            // Keeps the screen awake so downloads are not interrupted by the device sleeping.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            
            ShowDownloadUI();
            soundPanel.SetActive(true);
        }
        else
        {
            LoadNextScene();
        }
        #endregion assests checking
        
        // Runs after the panels are activated, because UpdateUITranslations skips texts that are
        // inactive in the hierarchy.
        UpdateUITranslations();
    }
    
    //called only once at the very first run
    private void ClearAssetBundleCache()
    {
        Debug.Log("ClearAssetBundleCache Called");
        Caching.CleanCache();
        for (int i = 0; i < totalAssetCount; i++)
        {
            fileName = (string)assetsList["bundles"][i]["f"];
            fileName = fileName.ToLower();
            // Removes the per-bundle version markers too; otherwise StartDownload would treat the
            // cleared bundles as already present.
            PlayerPrefs.DeleteKey("preload_asset_" + fileName);
        }
        
        PlayerPrefs.DeleteKey("AssetDownloadVer");
        PlayerPrefs.Save();
    }

    private void LoadNextScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
    
    void Update()
    {
        if (SceneManager.GetActiveScene().name != "preload_assets")
        {
            return;
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Debug.Log("preload_assets quit called");
            Application.Quit();
        }
        
        // Stall watchdog. For example, with 10 required, 9 done and 20 seconds without progress,
        // 9/10 = 0.9 > 0.8, so a Skip entry makes it 10 of 10 and finishes the run without saving
        // the version.
        if (completedList.Count > 0     //To rule out any initial start issues
            && Time.fixedTime - startDownloadTime > 20f // allowed time exceeded
            && (((float)completedList.Count / (float)actualRequiredTotalAssetCount) > 0.8f) // downloaded atleast 80%
            )
        {
            SingleDownloadCompleted("Skip" + (Time.fixedTime));
        }
    }
    
    private void ResetProgress()
    {
        // Also called by StartDownload, so a new start clears the queues left by an earlier one.
        filesProgressLabel.text = Language.Get("LOADING_PROGRESS", "General", "LOADING_PROGRESS") + "...";
        fileName = string.Empty;
        filesProgressBar.value = 0;
        filesProgressBar.maxValue = totalAssetCount;
        downloadList = new Dictionary<string, int>();
        completedList = new List<string>();
    }
    
    public void ProceedDownloadButtonClick()
    {
        proceedPromptPanel.SetActive(false);
        StartDownload();
    }
    
    public void CancelDownloadButtonClick()
    {
        proceedPromptPanel.SetActive(false);
        Application.Quit();
    }
    
    public void StartDownload()
    {
        ResetProgress();
        startDownloadTime = Time.fixedTime;
        
        actualRequiredTotalAssetCount = 0;
        for (int i = 0; i < totalAssetCount; i++)
        {
            fileName = (string)assetsList["bundles"][i]["f"];
            fileName = fileName.ToLower();
            int fileVersion;
            // A version that fails to parse becomes 0; since the stored default is also 0, that
            // bundle is always skipped.
            int.TryParse((string)assetsList["bundles"][i]["v"], out fileVersion);
            
            // Skip already downloaded
            if (PlayerPrefs.GetInt("preload_asset_" + fileName, 0) >= fileVersion)
            {
                continue;
            }
            
            // Dictionary.Add throws on a duplicate key, so file names must be unique after
            // lowercasing.
            downloadList.Add(fileName, fileVersion);
        }

        actualRequiredTotalAssetCount = downloadList.Count;
        filesProgressBar.maxValue = downloadList.Count;

        int downloadStartCounter = 0;
        Dictionary<string, int> startList = new Dictionary<string, int>();

        foreach (var item in downloadList)
        {
            if (downloadStartCounter >= MAX_CONCURRENT_DOWNLOADS)
            {
                break;
            }

            StartCoroutine(DownloadSingleAsset(item.Key, item.Value));
            startList.Add(item.Key, item.Value);
            downloadStartCounter++;
        }

        // Started items are removed after the loop, because a dictionary cannot change while it is
        // being enumerated.
        foreach (var item in startList)
        {
            downloadList.Remove(item.Key);
        }
        
        // When nothing needed downloading, 0 >= 0 holds, so the run finishes at once and records
        // latestVersion.
        if (completedList.Count >= actualRequiredTotalAssetCount)
        {
            AllDownloadCompleted();
        }
    }
    
    private void SingleDownloadCompleted(string asset)
    {
        startDownloadTime = Time.fixedTime;
        completedList.Add(asset);
        filesProgressBar.value = completedList.Count;
        // Percentage uses two decimals; for example, 3 of 8 shows "37.50%".
        filesProgressLabel.text = Language.Get("LOADING_PROGRESS", "General") + string.Format(": {0:N2}", (((float)completedList.Count / (float)(actualRequiredTotalAssetCount)) * 100) ) + "%";
        
        if (completedList.Count >= actualRequiredTotalAssetCount)
        {
            AllDownloadCompleted();
        }
        else
        {
            if (downloadList.Count > 0)
            {
                foreach (var item in downloadList)
                {
                    StartCoroutine(DownloadSingleAsset(item.Key, item.Value));
                    // The break right after Remove ends the enumeration, which keeps the
                    // dictionary change from breaking the loop.
                    downloadList.Remove(item.Key);
                    break;
                }
                
            }
        }
    }
    
    private void AllDownloadCompleted()
    {
        // Any skip leaves AssetDownloadVer unchanged, so the next launch prompts again and fetches
        // only bundles without a current per-bundle marker.
        if (!completedList.Exists(c => c.StartsWith("Skip")))
        {
            PlayerPrefs.SetInt("AssetDownloadVer", latestVersion);
        }
        LoadNextScene();
    }
    
    IEnumerator DownloadSingleAsset(string asset, int fileVersion)
    {
        asset = asset.ToLower();
        string url = "https://static.example/bg/bundles/u5.6/android/" + asset + ".android.class";
        
        // Passing the version lets Unity reuse a cached copy with that same version instead of
        // downloading it again.
        WWW www = WWW.LoadFromCacheOrDownload(url, fileVersion);

        yield return www;
        
        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error + " url: " + url);
            
            // A failure counts toward completion but writes no per-bundle marker, so that bundle
            // is retried on a later run.
            SingleDownloadCompleted("Skip" + asset);
            yield break;
        }

        PlayerPrefs.SetInt("preload_asset_" + asset, fileVersion);
        www.Dispose();
        www = null;
        
        SingleDownloadCompleted(asset);
    }
    
    ///<summary>
    ///Update the UI texts
    ///</summary>
    public void UpdateUITranslations()
    {
        try
        {
            //Update the UI Interactions with text components
            if (txtSound.gameObject.activeInHierarchy)
            {
                txtSound.text = Language.Get("SOUND", "General");
            }
            if (txtSoundInfo.gameObject.activeInHierarchy)
            {
                txtSoundInfo.text = Language.Get("YOU_CAN_TURN_ON_SOUND_AGAIN", "General");
            }
            if (txtGameDataTitle.gameObject.activeInHierarchy)
            {
                txtGameDataTitle.text = Language.Get("GAME_DATA_FILES", "General");
            }
            if (txtExitButton.gameObject.activeInHierarchy)
            {
                txtExitButton.text = Language.Get("EXIT", "General");
            }
            if (txtProceedButton.gameObject.activeInHierarchy)
            {
                txtProceedButton.text = Language.Get("PROCEED", "General");
            }
            if (txtGameDataDescription.gameObject.activeInHierarchy)
            {
                // The localized template takes the game title as its {0} argument; the three
                // sentences are joined with ". " and end with a period.
                txtGameDataDescription.text = string.Format(Language.Get("REQUIRES_THE_DOWNLOAD_OF_ADDITIONAL_GAME_DATA", "General"), Language.Get("GAME_TITLE", "General")) + ". "
                        + Language.Get("PLEASE_ENSURE_STRONG_CONNECTION", "General") + ". " + Language.Get("DOWNLOAD_VIA_WIFI", "General") + ".";
            }
        }
        catch (Exception ex)
        {
            // A missing text or translation error is only logged, so the preload flow continues.
            Debug.LogWarning(ex);
        }
    }
}
