/*
 * Shows a loading panel with a progress bar and one tip, then loads the requested scene once the
 * tip is ready. A tip is either a custom panel in the current language or a random tips.json text
 * paired with a random qualifying crew member's title, name, rarity stars and image. ChangeTips
 * makes the pick and saves it to PlayerPrefs, and SetTip reads PlayerPrefs back, fills the UI and
 * sets IsTipSet. SceneLoaderFadeOut waits on that flag before calling SceneManager.LoadScene, and
 * HideLoaderProgress clears it for the next load.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleJSON;
using LocalizationPackage;

public class SceneLoaderInstance : MonoBehaviour {
    public GameObject sceneLoaderPanel = null;
    /// <summary>
    /// Parsed tips data; ShowAvatarTips reads its first child as a list of entries with "key" and
    /// "EN" fields.
    /// </summary>
    public JSONClass tipsJSONClass;

    private bool IsTipSet = false;
    private string crewTitle;
    private string crewName;
    private int crewRarity;
    private string crewImage;
    private string tipsKey;
    private string tipsDefault;

    public GameObject avatarContainerPanel;
    public GameObject customTipsContainerPanel;
    public RawImage crewRawImage;
    public Image progressBar;
    public GameObject rarityStarsPanel;
    public Image[] rarityStars;
    public Sprite rarityStarBronze;
    public Sprite rarityStarSilver;
    public Sprite rarityStarGold;
    public Text crewTitleText;
    public Text crewText;
    public Text tipsText;

    /// <summary>
    /// Compared with a roll in [0, 1] by ChangeTips: with 0.4, a roll of 0.35 picks the custom
    /// panel and a roll of 0.6 picks an avatar tip.
    /// </summary>
    public float customTipsChance = 0.4f;		//percentage (max 1.0 is 100%)

    /// <summary>
    /// Parses tips.json only on the first call, so later calls reuse the parsed data and skip
    /// ResetScene.
    /// </summary>
    public void Init() {
        //General messages are sourced from tips.json
        if (tipsJSONClass == null) {
            TextAsset tipsAsset = (TextAsset)Resources.Load("Data/tips", typeof(TextAsset));
            tipsJSONClass = JSONNode.Parse(tipsAsset.text) as JSONClass;

            ResetScene();
        }
    }

    private void ResetScene() {
        IsTipSet = false;
        progressBar.fillAmount = 0f;
    }

    //Setup new scene load call, yield for effects, and load new scene
    public IEnumerator SceneLoaderFadeOut(string scene, bool playFadeOut = true) {
        playFadeOut = false;
		if (Camera.main != null) {
			if (playFadeOut) {
                float duration = 160f;
                while (Camera.main.fieldOfView < duration) {
                    Camera.main.fieldOfView += 3f;
                    yield return null;
                }
                Camera.main.fieldOfView = 179f;
            } 
			
		}
        // Starting at zero with changeTips true picks and saves a fresh tip, and SetTip starts
        // because IsTipSet is false.
        ShowLoaderProgress(0f, true);
        // Waits frame by frame until SetTip has filled the panel, including any crew texture load,
        // so the tip is visible before the scene switch.
        while (!IsTipSet) {
            yield return null;
        }
        SceneManager.LoadScene(scene);
        yield break;
    }

    public void ChangeTips() {
        // The float overload of Random.Range includes both ends, and with the <= test a chance of
        // 1.0 always picks custom tips.
        float randomFloat = UnityEngine.Random.Range(0.0f, 1.0f);
        if (randomFloat <= customTipsChance) {
            ShowCustomTips();
        }
        else {
            ShowAvatarTips();
        }
    }

    private void ShowCustomTips() {
        customTipsContainerPanel.SetActive(true);		//Unity hides children only, activate parent container.
        avatarContainerPanel.SetActive(false);

        // When SetTip later reads this saved key back, it shows the custom panel instead of an
        // avatar tip.
        PlayerPrefs.SetString("TipsKey", "CUSTOM");

        string currentLanguage = "EN";
        if (Constants.SupportedLanguages.ContainsKey(GameState.selectedLang)) {
            currentLanguage = Constants.SupportedLanguages [GameState.selectedLang];
        }

        CustomTipPanel panel = customTipsContainerPanel.GetComponentInChildren<CustomTipPanel>();
        bool foundLang = false;
        //enable current language, and disable the rest
        for (int i = 0; i < panel.langObj.Length; i++) {
            if (panel.langObj[i].name == currentLanguage) {
                panel.langObj[i].SetActive(true);
                foundLang = true;
            }
            else {
                panel.langObj[i].SetActive(false);
            }
        }
        // With no match every child is inactive, so the first one is shown as a fallback.
        if (!foundLang) {
            panel.langObj[0].SetActive(true);
        }
    }

    private void ShowAvatarTips() {
        customTipsContainerPanel.SetActive(false);
        avatarContainerPanel.SetActive(true);

        //Load basic tip with crew rarity icon and avatar.
        crewName = PlayerPrefs.GetString("TipsCrewName", string.Empty);
        crewRarity = PlayerPrefs.GetInt("TipsCrewRarity", 0);
        crewImage = PlayerPrefs.GetString("TipsCrewImage", string.Empty);
        tipsKey = PlayerPrefs.GetString("TipsKey", string.Empty);
        tipsDefault = PlayerPrefs.GetString("TipsDefault", string.Empty);

        // The random tip replaces the key and default text just read from PlayerPrefs; the int
        // overload of Range excludes the upper bound, so the index stays inside the list.
        int randIndex = UnityEngine.Random.Range(0, tipsJSONClass[0].Count);
        tipsKey = tipsJSONClass[0][randIndex]["key"].Value;
        tipsDefault = tipsJSONClass[0][randIndex]["EN"].Value;

        // Returning here leaves PlayerPrefs unchanged, so the new tip lives only in the fields.
        if (GameState.configs["Crew"] == null) {
            Debug.LogWarning("Error setting scene loader crew data: no crew config data");
            return;
        }

        Hashtable crewData = GameState.configs["Crew"] as Hashtable;

        List<Crew> crewList = new List<Crew>();
        foreach (DictionaryEntry crewEntry in crewData) {
            Crew currentCrew = crewEntry.Value as Crew;
            if (currentCrew == null) { continue; }

            // filter rarity 3* or higher
            if (currentCrew.rarity >= 3 && currentCrew.iconName != null && currentCrew.iconName != string.Empty && currentCrew.canEquip) {
                // A candidate also needs a non-empty icon name and canEquip set, and this one id
                // is always left out.
                if (currentCrew.id == 107) { continue; }

                crewList.Add(currentCrew);
            }
        }

        // When no crew qualifies, nothing is saved and PlayerPrefs keep the previous tip.
        if (crewList.Count > 0) {
            int randIndex2 = UnityEngine.Random.Range(0, crewList.Count);
            Crew currentCrew = crewList[randIndex2];

            crewTitle = currentCrew.translatedTitle();
            crewName = currentCrew.translatedName();
            crewRarity = currentCrew.rarity;
            crewImage = currentCrew.iconNameFull;

            // Saving the pick lets SetTip, which reads only PlayerPrefs, show it; later loads also
            // reuse it until it is replaced.
            PlayerPrefs.SetString("TipsCrewTitle", crewTitle);
            PlayerPrefs.SetString("TipsCrewName", crewName);
            PlayerPrefs.SetInt("TipsCrewRarity", crewRarity);
            PlayerPrefs.SetString("TipsCrewImage", crewImage);
            PlayerPrefs.SetString("TipsKey", tipsKey);
            PlayerPrefs.SetString("TipsDefault", tipsDefault);

            if (crewImage == string.Empty) {
                Debug.LogWarning("Error setting scene loader crew data: crew index " + randIndex2);
            }
        }
    }

    /// <summary>
    /// Fills the avatar tip UI from the values saved in PlayerPrefs, picking a new tip first if the
    /// saved key or image is empty.
    /// </summary>
    public IEnumerator SetTip() {
        //new Tip
        crewTitle = PlayerPrefs.GetString("TipsCrewTitle", string.Empty);
        crewName = PlayerPrefs.GetString("TipsCrewName", string.Empty);
        crewRarity = PlayerPrefs.GetInt("TipsCrewRarity", 0);
        crewImage = PlayerPrefs.GetString("TipsCrewImage", string.Empty);
        tipsKey = PlayerPrefs.GetString("TipsKey", string.Empty);
        tipsDefault = PlayerPrefs.GetString("TipsDefault", string.Empty);

        // ShowAvatarTips also sets the fields directly, so a fresh pick made here is what the code
        // below displays.
        if (tipsKey == string.Empty || crewImage == string.Empty) {
            ChangeTips();
        }

        // Custom tips need no text or texture, so the flag is set at once.
        if (tipsKey == "CUSTOM") {
            ShowCustomTips();
            IsTipSet = true;
            yield break;
        }

        customTipsContainerPanel.SetActive(false);
        avatarContainerPanel.SetActive(true);

        // The English text from tips.json is passed to Language.Get as its default.
        tipsText.text = Language.Get(tipsKey, "Loading Tips", tipsDefault);
        crewTitleText.text = crewTitle;
        crewTitleText.gameObject.SetActive(true);

        crewText.text = crewName;
        crewText.gameObject.SetActive(true);

        rarityStarsPanel.SetActive(true);
        // Star i is shown when i + 1 <= rarity: with rarity 4 and five stars, indices 0 to 3 show
        // and index 4 hides.
        for (int i = 0; i < rarityStars.Length; i++) {
            Image image = rarityStars[i];
            if (i + 1 <= crewRarity) {
                image.gameObject.SetActive(true);

                // A sprite name that matches no case leaves the star's current sprite unchanged.
                string raritySprite = Rarity.GetRaritySprite(crewRarity);
                if (raritySprite != null) {
                    switch (raritySprite) {
                        case "bronze_star":
                            image.sprite = rarityStarBronze;
                            break;
                        case "silver_star":
                            image.sprite = rarityStarSilver;
                            break;

                        case "gold_star":
                            image.sprite = rarityStarGold;
                            break;
                    }
                }
            }
            else {
                image.gameObject.SetActive(false);
            }
        }

        // This waits for the crew texture load, so IsTipSet, and with it the scene load, come only
        // after it.
        if (crewImage != null && crewImage != string.Empty) {
            crewRawImage.enabled = false;
            yield return StartCoroutine(Utils.SetTextureAssetBundle(crewImage, crewRawImage, Utils.TextureType.Crew, true));
        }
        else {
            Debug.LogWarning("No crew image for scene loader");
        }
        IsTipSet = true;
    }

    /// <summary>
    /// Called by scenes with values from 0 to 1 to drive the bar; makes the panel visible and last
    /// among its siblings so it draws over them.
    /// </summary>
    public void ShowLoaderProgress(float progress, bool changeTips = false) {
        if (!sceneLoaderPanel || !sceneLoaderPanel.activeInHierarchy) {
            sceneLoaderPanel.SetActive(true);
            sceneLoaderPanel.transform.SetAsLastSibling();
        }
        progressBar.fillAmount = progress;

        if (changeTips) {
            ChangeTips();
        }

        if (!IsTipSet) {
            StartCoroutine(SetTip());
        }
    }

    /// <summary>
    /// Clears the crew display and hides the panel; ResetScene then empties the bar and clears
    /// IsTipSet so the next ShowLoaderProgress starts SetTip again.
    /// </summary>
    public void HideLoaderProgress() {
        for (int i = 0; i < rarityStars.Length; i++) {
            Image image = rarityStars[i];
            image.gameObject.SetActive(false);
        }
        crewTitleText.text = string.Empty;
        crewText.text = string.Empty;
        crewRawImage.enabled = false;

        sceneLoaderPanel.SetActive(false);
        ResetScene();
    }
}
