/*
 * Runs the game's startup as a status machine. Once the Facebook SDK initialises, it fetches the
 * server version and property lists, applies server-tuned limits, and stops with a download prompt
 * if the bundled version is older. Otherwise it loads each config table from the server or the
 * PlayerPrefs cache and builds objects by reflection. When every table is flagged loaded, it links
 * the AI and static data and opens a session with a saved Calbevia token or the device id. It then
 * either drives signup or fetches the user and player data. Callbacks check the static status and
 * ignore results that arrive at the wrong stage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using SimpleJSON;
using Facebook.Unity;
using UnityEngine.UI;
using LocalizationPackage;
using UniRx;

/// <summary>
/// Awake publishes the instance through the static current, and status is static too. A second
/// instance would therefore share and overwrite the same stage and reference.
/// </summary>
public class PreloadController : MonoBehaviour {
    /// <summary>
    /// Stages listed in the order the pipeline reaches them. Handlers compare status against a
    /// single expected value, so only equality matters, not the numeric order.
    /// </summary>
    public enum PreloadStatus
    {
        Init,
        VersionChecked,
        ConfigChecked,
        FBLogin,
        PlayerMe,
        PlayerData,
        Ready,
    }

    public Text errorLabel;
    public Text signedin_label;
    public Text version_label;
    public CanvasGroup UIBasePanel;
    public CanvasGroup main_panel;
    public GameObject PBEMessagePanel;
    public GameObject pnlMessage;
    public CanvasGroup signupCreateMainPanel;
    public CanvasGroup create_panel;
    public CanvasGroup signup_panel;
    public GameObject signup_guest_panel;
    public InputField txtNewUserName;
    public Text lblTapToStart;
    public Button btnRetry;
    public Button btnSignup;

    /// <summary>
    /// Static, so other code can read the current stage. Each stage handler below checks it before
    /// acting, and RetryPreload resets it through SetInit.
    /// </summary>
    public static PreloadStatus status;
    /// <summary>
    /// Set when SetupEnemyData2 finishes linking the AI and static tables. GetPlayerData waits
    /// until both this and initPlayerData are true, so whichever finishes second sends the request.
    /// </summary>
    private bool initEnemyData;
    private bool initPlayerData;
    public static PreloadController current;

    /// <summary>
    /// Registration value returned by user/initsession2 when no account exists yet. It is sent back
    /// unchanged in the signup form. FBGetUserData also uses a non-empty value to decide whether to
    /// prefill the name field.
    /// </summary>
    private string register;

    public Text txtAccountLoginTitle;
    public Text txtPleaseSelect;
    public Text txtGuestAccountButton;
    public Text txtYouWillNot;
    public Text txtRecommended;
    public Text txtReload;
    public Text txtCreateTitle;
    public Text txtEnterName;
    public Text txtUserName;
    public Text txtMaxCharacters;
    public Text txtConfirm;

    /// <summary>
    /// Unity holds back Start and Update while the component is disabled. SetInit re-enables it,
    /// either from the Facebook init callback or right away when the SDK is already initialised.
    /// </summary>
    private void Awake()
    {
        current = this;
        enabled = false;

        if (!FB.IsInitialized)
        {
            FB.Init(SetInit, OnHideUnity);
        }
        else
        {
            SetInit();
        }

        // Init Components
        if (lblTapToStart != null)
        {
            lblTapToStart.gameObject.SetActive(false);
        }

        // These panels start hidden; InitializeUser shows them only when the server asks for
        // registration.
        Utils.HideCanvasGroup(create_panel);
        Utils.HideCanvasGroup(signup_panel);
        Utils.HideCanvasGroup(signupCreateMainPanel);
    }

    /// <summary>
    /// Configures the shared Calbevia.Instance with this game's id, the premium currency name for
    /// each language, and the premium currency granted on signup. All values are assigned as given.
    /// </summary>
    private void SetCalbeviaSDKforStarBattleships()
    {
        //set Star Battleships GameId
        Calbevia.Instance.gameId = 103;

        //set premium currency name for Star Battleships
        Calbevia.Instance.enPremiumCurrency = "Unobtainium";
        Calbevia.Instance.jpPremiumCurrency = "アンオブタニウム";
        Calbevia.Instance.zhTwPremiumCurrency = "星際寶石";
        Calbevia.Instance.zhCnPremiumCurrency = "星际宝石";
        Calbevia.Instance.esPremiumCurrency = "Unobtainium";
        Calbevia.Instance.idPremiumCurrency = "Unobtainium";

        //set signup reward
        Calbevia.Instance.signupPremiumCurrencyReward = "50";
    }

    /// <summary>
    /// Facebook SDK callback for when its UI covers or uncovers the game. A time scale of 0 pauses
    /// time-based gameplay while the game is hidden, and 1 resumes it.
    /// </summary>
    void OnHideUnity(bool isGameShown)
    {
        Time.timeScale = (isGameShown) ? 1 : 0;
    }

    /// <summary>
    /// Builds an id from a prefix, a random 64-bit number from a cryptographic generator written in
    /// decimal, a dot, and the whole seconds elapsed since the Epoc2010 epoch in local time. For
    /// example, a random value of 42 and 12345.4 elapsed seconds gives sbs42.12345.
    /// </summary>
    private string GenerateNewUniqueId()
    {
        DateTime Epoc2010 = new DateTime(2010, 1, 1);
        DateTime now = DateTime.Now;
        long diff = now.Ticks - Epoc2010.Ticks;
        TimeSpan sec = new TimeSpan(diff);
        byte[] randomBytes = new byte[8];
        RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
        rng.GetBytes(randomBytes);
        // Any 64-bit unsigned value can appear, so the random part has from 1 to 20 digits.
        ulong randomPart = BitConverter.ToUInt64(randomBytes, 0);
        return "sbs" + randomPart + "." + Math.Round(sec.TotalSeconds);
    }

    /// <summary>
    /// Chooses GameState.deviceId. With no saved fleet and no saved token this counts as a first
    /// run: a fresh id is used for this session only and is not saved here, because SignUpUser
    /// later stores the token the server returns. If a fleet is saved but the token is missing, a
    /// new id is generated, saved and read back, so memory and PlayerPrefs agree.
    /// </summary>
    private void SetDeviceId()
    {
        //First Time Login
        if (PlayerPrefs.GetString("explore_fleet", string.Empty) == string.Empty && PlayerPrefs.GetString("DeviceToken", string.Empty) == string.Empty)
        {
            GameState.deviceId = GenerateNewUniqueId();
        }
        else
        {
            GameState.deviceId = PlayerPrefs.GetString("DeviceToken", string.Empty);

            if (GameState.deviceId == string.Empty)
            {
                PlayerPrefs.SetString("DeviceToken", GenerateNewUniqueId());
                PlayerPrefs.Save();
                GameState.deviceId = PlayerPrefs.GetString("DeviceToken", string.Empty);
            }
        }
    }

    /// <summary>
    /// Runs only after SetInit has enabled the component, so the version requests may already be in
    /// flight. It restores local settings, resolves the device id, loads cached config versions,
    /// and starts server time sync and the scene loader.
    /// </summary>
    void Start()
    {
        //init translation
        UpdateUITranslations();

        // Defaults to normal speed 1.0 when no combat speed was saved.
        CombatState.combatSpeed = PlayerPrefs.GetFloat("combat_speed", 1.0f);
        GameState.fbtoken = string.Empty;
        // An empty string means no saved Calbevia login; CheckAllDataLoaded then falls back to the
        // device id.
        GameState.calbeviaToken = PlayerPrefs.GetString("calbevia_token",string.Empty);
        SetDeviceId();

        PBEMessagePanel.SetActive(false);

        // Fills GameState.versions. Its keys decide which server configs CheckDataToLoad will
        // track and load.
        RetrievePlayerPref();
        BgServer.InitTime();
        BgServer.SyncTime();
        SceneLoaderController.Init(true);
        SceneLoaderController.HideLoaderProgress();


        SetCalbeviaSDKforStarBattleships();
    }

    /// <summary>
    /// Clearing both tables lets the next pass mark every config not-loaded again and rebuild it.
    /// SetInit sets status back to Init, so late callbacks from the earlier pass fail their status
    /// checks.
    /// </summary>
    public void RetryPreload()
    {
        GameState.configloaded.Clear();
        GameState.configs.Clear();
        SetInit();
    }

    /// <summary>
    /// Entry point of the pipeline, reached from the Facebook init callback, Awake and
    /// RetryPreload. It enables the component, sets status to Init, shows the retry button and the
    /// checking message, and blanks the version number before requesting versions.
    /// </summary>
    void SetInit()
    {
        this.enabled = true;

        status = PreloadStatus.Init;

        if (btnRetry != null)
        {
            btnRetry.gameObject.SetActive(true);
        }

        if (errorLabel != null)
        {
            errorLabel.text = Language.Get("CHECKING_SERVER", "General") + "...";
        }

        version_label.text = Language.Get("BETA_VERSION", "General") + ": -";

        InitCheckVersion();
    }

    /// <summary>
    /// Requests the version and properties lists in parallel. WhenAll emits one array in argument
    /// order once both complete, so index 0 holds versions and index 1 holds properties. If either
    /// request fails, only the error handler runs and the pipeline does not advance.
    /// </summary>
    void InitCheckVersion()
    {
        Observable.WhenAll(
            BgServer.CreateGet("version"),
            BgServer.CreateGet("properties")
            )
            .Subscribe
            (
                xs => { CheckGameVersion(xs); },
                ex => { BgServer.ErrorResponse(ex, "Error Get Versions"); }
            );
    }

    /// <summary>
    /// Loads the last applied version of each config table, defaulting to 0 when never saved. Each
    /// key is both the config name the server reports and the class name InitConfigData resolves.
    /// The V-prefixed pref is the one CheckDataToLoad writes after a successful download.
    /// </summary>
    void RetrievePlayerPref()
    {
        GameState.versions["Ship"] = PlayerPrefs.GetInt("VShip", 0);
        GameState.versions["ShipClass"] = PlayerPrefs.GetInt("VShipClass", 0);
        GameState.versions["Weapon"] = PlayerPrefs.GetInt("VWeapon", 0);
        GameState.versions["Armor"] = PlayerPrefs.GetInt("VArmor", 0);
        GameState.versions["Shield"] = PlayerPrefs.GetInt("VShield", 0);
        GameState.versions["Engine"] = PlayerPrefs.GetInt("VEngine", 0);
        GameState.versions["Crew"] = PlayerPrefs.GetInt("VCrew", 0);
        GameState.versions["Misc"] = PlayerPrefs.GetInt("VMisc", 0);
        GameState.versions["Rarity"] = PlayerPrefs.GetInt("VRarity", 0);
        GameState.versions["ItemSkill"] = PlayerPrefs.GetInt("VItemSkill", 0);
        GameState.versions["Skill"] = PlayerPrefs.GetInt("VSkill", 0);
        GameState.versions["Gacha"] = PlayerPrefs.GetInt("VGacha", 0);
        GameState.versions["Area"] = PlayerPrefs.GetInt("VArea", 0);
        GameState.versions["Stage"] = PlayerPrefs.GetInt("VStage", 0);
        GameState.versions["StageNode"] = PlayerPrefs.GetInt("VStageNode", 0);
        GameState.versions["ResourceNode"] = PlayerPrefs.GetInt("VResourceNode", 0);
        GameState.versions["SearchEvent"] = PlayerPrefs.GetInt("VSearchEvent", 0);
        GameState.versions["SkillEffect"] = PlayerPrefs.GetInt("VSkillEffect", 0);
        GameState.versions["ShipSkin"] = PlayerPrefs.GetInt("VShipSkin", 0);
        GameState.versions["Achievement"] = PlayerPrefs.GetInt("VAchievement", 0);
        GameState.versions["AchievementRequirement"] = PlayerPrefs.GetInt("VAchievementRequirement", 0);
        GameState.versions["DailyLoginReward"] = PlayerPrefs.GetInt("VDailyLoginReward", 0);
        GameState.versions["PvpRank"] = PlayerPrefs.GetInt("VPvpRank", 0);

        // AI tables keep their own keys here, but InitConfigData builds their rows as the matching
        // Player classes.
        GameState.versions["AIFleet"] = PlayerPrefs.GetInt("VAIFleet", 0);
        GameState.versions["AIShip"] = PlayerPrefs.GetInt("VAIShip", 0);
        GameState.versions["AIFleetShip"] = PlayerPrefs.GetInt("VAIFleetShip", 0);
        GameState.versions["AIInventory"] = PlayerPrefs.GetInt("VAIInventory", 0);
    }

    /// <summary>
    /// Handles the combined version and properties response. It validates both arrays, applies
    /// server-tuned limits and multipliers from the properties, and reads the bundled package
    /// version. It then either continues to config loading or asks the player to download a newer
    /// build.
    /// </summary>
    void CheckGameVersion(string[] res)
    {
        status = PreloadStatus.VersionChecked;

        if (btnRetry != null)
        {
            btnRetry.gameObject.SetActive(true);
        }

        if (errorLabel != null)
        {
            errorLabel.text = Language.Get("SYNC_CONFIGURATION", "General") + "...";
        }

        // Either entry can be null when a request returned nothing. Stopping here leaves status at
        // VersionChecked with the retry button visible.
        if (res == null || res[0] == null || res[1] == null)
        {
            BgServer.ErrorResponse("Error Check Versions, empty data returned");
            return;
        }

        string verList = res[0];
        string propList = res[1];

        // HasError returns the parsed node. A result that is not a JSON array makes the cast yield
        // null, which stops the pipeline here.
        JSONArray verData = BgServer.HasError(verList) as JSONArray;
        if (verData == null)
        {
            return;
        }

        JSONArray propData = BgServer.HasError(propList) as JSONArray;
        if (propData == null)
        {
            return;
        }

        // Reset first, so a property list without version_android leaves 0, which any bundled
        // version passes in the comparison below.
        GameState.version = 0;
        foreach (JSONNode property in propData)
        {
            // Entries without a PropertyKey are skipped, and unknown keys fall through the switch
            // without effect.
            string propKey = (string)property["PropertyKey"];

            if (propKey == null)
                continue;

            switch (propKey)
            {
                case "version_android":
                    GameState.version = property["PropertyValue"].AsInt;
                    break;
                case "level_cap_player":
                    Level.MAX_PLAYER_LEVEL = property["PropertyValue"].AsInt;
                    break;
                case "level_cap_ship":
                    Level.MAX_SHIP_LEVEL = property["PropertyValue"].AsInt;
                    break;
                case "capacity_limit_bounty":
                    Constants.PVP_FUEL_CAP = property["PropertyValue"].AsInt;
                    break;
                case "capacity_limit_fuel":
                    Constants.FUEL_CAP = property["PropertyValue"].AsInt;
                    break;
                case "pvp_point_multi":
                    Constants.THREAT_LEVEL_INFAMY_MULTIPLIER = property["PropertyValue"].AsFloat;
                    break;
                case "pvp_level_multi":
                    Constants.THREAT_LEVEL_PLAYER_LEVEL_MULTIPLIER = property["PropertyValue"].AsFloat;
                    break;
                case "pvp_ship_count_multi":
                    Constants.THREAT_LEVEL_SHIP_COUNT_MULTIPLIER = property["PropertyValue"].AsFloat;
                    break;
                case "pvp_ship_level_multi":
                    Constants.THREAT_LEVEL_SHIP_LEVEL_MULTIPLIER = property["PropertyValue"].AsFloat;
                    break;
                case "pvp_equip_level_multi":
                    Constants.THREAT_LEVEL_ITEM_LEVEL_MULTIPLIER = property["PropertyValue"].AsFloat;
                    break;
                case "guild_join_min_level":
                    Guild.GUILD_JOIN_MIN_LEVEL = property["PropertyValue"].AsInt;
                    break;
                case "guild_create_min_level":
                    Guild.GUILD_CREATE_MIN_LEVEL = property["PropertyValue"].AsInt;
                    break;
                case "guild_max_member_size":
                    Guild.GUILD_MAX_MEMBER_SIZE = property["PropertyValue"].AsInt;
                    break;
                case "guild_create_cost":
                    Guild.GUILD_CREATE_COST = property["PropertyValue"].AsInt;
                    break;
                case "guild_demote_leader_inactive_days":
                    Guild.GUILD_DEMOTE_LEADER_INACTIVE_DAYS = property["PropertyValue"].AsInt;
                    break;
                case "guild_kick_member_inactive_days":
                    Guild.GUILD_KICK_MEMBER_INACTIVE_DAYS = property["PropertyValue"].AsInt;
                    break;
                case "promotion_toggle":
                    // Only the value 1 turns promotions on. Any other number, including a missing
                    // value read as 0, turns them off.
                    if (property["PropertyValue"].AsInt == 1)
                    {
                        Constants.PROMOTION_ACTIVE = true;
                    }else
                    {
                        Constants.PROMOTION_ACTIVE = false;
                    }
                    break;
            }
        }

        // The bundled version comes from a text asset in Resources. When its JSON has no version
        // field, the previous Constants.PackageVersion is kept and only a warning is logged.
        TextAsset version = (TextAsset)Resources.Load("Data/game_version", typeof(TextAsset));
        JSONNode verJson = JSONNode.Parse(version.text);
        if (verJson["version"] != null)
        {
            Constants.PackageVersion = verJson["version"].AsInt;
        }else
        {
            Utils.DebugLogWarning("Cannot find local game version json" + version.text);
        }

        // Equal versions pass. For example, package 12 against server 11 shows 0.12.11 and
        // continues, while package 12 against server 13 stops with the download message and status
        // stays VersionChecked.
        if (Constants.PackageVersion >= GameState.version)
        {
            if (version_label != null)
            {
                version_label.text = Language.Get("BETA_VERSION", "General") + ": 0." + Constants.PackageVersion + "." + GameState.version;
            }

            CheckDataToLoad(verData);
        }
        else
        {
            print("OUTDATED. Current: " + GameState.version + " YOURS: " + Constants.PackageVersion.ToString());

            MessageControllerNew.ShowMessage("New Version Available. Click here to download.", MessageControllerNew.Type.Download);
        }
    }

    /// <summary>
    /// Starts one load for each server config entry whose name appears in GameState.versions; other
    /// names are skipped and never tracked. Each tracked name is first marked not-loaded. It is
    /// fetched when the server version is newer or nothing is cached, and read from the cache
    /// otherwise.
    /// </summary>
    void CheckDataToLoad(JSONArray verData)
    {
        foreach (JSONNode dataVersion in verData)
        {
            string configName = (string)dataVersion["n"];
            int configVer = dataVersion["v"].AsInt;
            int configVersion = 0;

            if (GameState.versions.ContainsKey(configName))
            {
                configVersion = GameState.versions[configName];
            }
            else
                continue;

            // Flagging each config before any load finishes keeps CheckAllDataLoaded from
            // declaring completion while later entries are still unregistered.
            GameState.configloaded[configName] = false;
            // For Ship, the cache key is DShip and the version key is VShip, the same V key
            // RetrievePlayerPref reads.
            string dataName = "D" + configName;
            string versionName = "V" + configName;
            
            // Example: stored VShip 4 with server v 5 downloads, and stored 5 with server 5 and a
            // cached DShip uses the cache. An empty DShip always downloads, whatever the versions.
            if (configVer > configVersion || PlayerPrefs.GetString(dataName, string.Empty) == string.Empty)
            {
                BgServer.CreateGet(configName.ToLower())
                    .Subscribe
                    (
                        response =>
                        {
                            // A failed or non-array response is not cached and leaves the config
                            // flagged not-loaded, so the pipeline waits for a retry.
                            if (BgServer.HasError(response) as JSONArray == null)
                            {
                                return;
                            }
                            // Data and version are saved only after a valid response, so a newer
                            // version number is never recorded without its data.
                            PlayerPrefs.SetString(dataName, response);
                            PlayerPrefs.SetInt(versionName, configVer);
                            InitConfigData(configName, response);
                        },
                        ex =>
                        {
                            BgServer.ErrorResponse(ex, "Error Get Config Data " + configName);
                        }
                    );
            }
            else
            {
                // Deferring the cached load with a timer lets the loop finish registering every
                // config as not-loaded first. A direct call could find only the configs registered
                // so far, all loaded, and advance early.
                Observable.Timer(TimeSpan.FromMilliseconds(1))
                    .Subscribe
                    (
                        x =>
                        {
                            InitConfigData(configName, PlayerPrefs.GetString(dataName, string.Empty));
                        }
                    );
            }
        }
    }

    /// <summary>
    /// Turns one config's JSON array into objects by reflection and stores them in
    /// GameState.configs under the original key, keyed by each object's Id. The class is found by
    /// name and needs a parameterless constructor, a public init method taking the node, and an Id
    /// method returning int, or long for AI tables. Calls are ignored unless status is still
    /// VersionChecked, which discards loads from an earlier pass.
    /// </summary>
    void InitConfigData(string key, string jsonstr)
    {
        if (status != PreloadStatus.VersionChecked)
            return;

        // Marked loaded before parsing, so a type that cannot be resolved still counts as loaded.
        GameState.configloaded[key] = true;

        Hashtable dict = new Hashtable();
        // An existing table is reused and entries are overwritten by Id. Reloading replaces
        // matching ids but keeps ids that are absent from the new data.
        if (GameState.configs.ContainsKey(key))
        {
            dict = GameState.configs[key] as Hashtable;
        }
        else
        {
            dict = new Hashtable();
            GameState.configs[key] = dict;
        }

        bool isAI = false;
        //Cache ai to playerfleet
        if (key == "AIFleet")
        {
            key = "PlayerFleet";
            isAI = true;
        }
        else if (key == "AIShip")
        {
            key = "PlayerShip";
            isAI = true;
        }
        else if (key == "AIFleetShip")
        {
            key = "PlayerFleetShip";
            isAI = true;
        }
        else if (key == "AIInventory")
        {
            key = "PlayerInventory";
            isAI = true;
        }

        // With a name that has no namespace or assembly, Type.GetType searches the calling
        // assembly and mscorlib. The class must therefore be a top-level type without a namespace
        // in this assembly.
        Type t = Type.GetType(key);
        if (t == null)
        {
            CheckAllDataLoaded();
            return;
        }
        System.Reflection.MethodInfo initfunc = t.GetMethod("init");
        System.Reflection.MethodInfo idFunc = t.GetMethod("Id");
        
        JSONArray arrdata = BgServer.HasError(jsonstr) as JSONArray;
        
        if (arrdata == null)
        {
            Debug.LogWarning("arrdata null" + key);
            return;
        }

        Hashtable items = null;
        // Equipment, crew, gacha and misc rows are also indexed in a shared Item table, so
        // SetupEnemyData2 can find any item by id. When two of these categories share an id, the
        // one loaded later replaces the other in Item.
        if (key == "Weapon" || key == "Armor" || key == "Shield" || key == "Engine" || key == "Crew" || key == "Gacha" || key == "Misc")
        {
            if (GameState.configs.ContainsKey("Item"))
            {
                items = GameState.configs["Item"] as Hashtable;
            }
            else
            {
                items = new Hashtable();
                GameState.configs["Item"] = items;
            }
        }
        
        foreach (JSONNode node in arrdata)
        {
            object data = Activator.CreateInstance(t);
            object[] objs = { node };
            initfunc.Invoke(data, objs);

            if (isAI)
            {
                // Each cast must match the exact return type of Id. Unboxing an int as long, or a
                // long as int, throws InvalidCastException.
                long val = (long)idFunc.Invoke(data, null);
                dict[val] = data;
            }
            else
            {
                int val = (int)idFunc.Invoke(data, null);
                dict[val] = data;
                if (items != null)
                {
                    items[val] = data;
                }
            }
        }

        arrdata = null;

        CheckAllDataLoaded();
    }

    /// <summary>
    /// Advances to ConfigChecked once every tracked config is flagged loaded and the pipeline is
    /// still at VersionChecked; the status check keeps a second call from repeating the setup. An
    /// empty configloaded counts as ready. It then links enemy data and opens a session, using the
    /// saved Calbevia token when one exists and the device id otherwise.
    /// </summary>
    void CheckAllDataLoaded()
    {
        bool ready = true;

        foreach (KeyValuePair<string, bool> kp in GameState.configloaded)
        {
            if (!kp.Value)
            {
                ready = false;
                break;
            }
        }

        if (ready && status == PreloadStatus.VersionChecked)
        {
            status = PreloadStatus.ConfigChecked;

            if (btnRetry != null)
            {
                btnRetry.gameObject.SetActive(true);
            }

            if (errorLabel != null)
            {
                errorLabel.text = "Login to facebook...";
            }
            SetupEnemyData2();
            if (GameState.calbeviaToken != string.Empty)
            {
                OnLoggedIn("GB",GameState.calbeviaToken);
            }
            else
            {
                OnLoggedIn("DEV",GameState.deviceId);
            }
        }

    }

    /// <summary>
    /// Links the loaded tables into object graphs. Skill effects are grouped by level under their
    /// skill, item skills are tied to skills and items, and ship skins, classes and ultimate skills
    /// are attached to ships. AI ships get their ship definitions and skins, AI fleet ships join
    /// their fleets, and stages join areas with their enemy fleet. Each table is read directly from
    /// configs.
    /// </summary>
    void SetupEnemyData2()
    {
        //this will percolate down the enemy fleet
        Hashtable aiFleets = GameState.configs["AIFleet"] as Hashtable;
        Hashtable aiShips = GameState.configs["AIShip"] as Hashtable;
        Hashtable aiItems = GameState.configs["AIInventory"] as Hashtable;
        Hashtable aiFleetShips = GameState.configs["AIFleetShip"] as Hashtable;
        Hashtable ships = GameState.configs["Ship"] as Hashtable;
        Hashtable shipSkins = GameState.configs["ShipSkin"] as Hashtable;
        Hashtable areas = GameState.configs["Area"] as Hashtable;
        Hashtable stages = GameState.configs["Stage"] as Hashtable;
        Hashtable items = GameState.configs["Item"] as Hashtable;
        Hashtable shipclass = GameState.configs["ShipClass"] as Hashtable;
        Hashtable skills = GameState.configs["Skill"] as Hashtable;
        Hashtable skilleffects = GameState.configs["SkillEffect"] as Hashtable;
        Hashtable itemskills = GameState.configs["ItemSkill"] as Hashtable;

        // Effects are cleared before regrouping, so rebuilding the tables does not append
        // duplicates to existing skills.
        foreach (DictionaryEntry de in skills)
        {
            Skill skill = de.Value as Skill;
            skill.effects.Clear();
        }

        foreach (DictionaryEntry de in skilleffects)
        {
            SkillEffect se = de.Value as SkillEffect;
            Skill skill = skills[se.skillId] as Skill;
            if (skill != null && skill.effects != null)
            {
                int level = se.level;
                List<SkillEffect> ls = null;

                // Effects are bucketed by level; for example, two effects at level 3 end up in one
                // list under key 3.
                if (!skill.effects.ContainsKey(level))
                {
                    ls = new List<SkillEffect>();
                    skill.effects[level] = ls;
                }else
                {
                    ls = skill.effects[level];
                }
                ls.Add(se);
            }
        }

        foreach (DictionaryEntry de in itemskills)
        {
            ItemSkill ist = de.Value as ItemSkill;
            ist.skill = skills[ist.skillId] as Skill;
        }

        foreach (DictionaryEntry de in items)
        {
            Item it = de.Value as Item;
            
            // Item skills are rebuilt from scratch by scanning every ItemSkill for each item, so
            // the cost grows with the number of items times the number of item skills.
            it.skills.Clear();
            if (it != null)
            {
                foreach (DictionaryEntry d in itemskills)
                {
                    ItemSkill ist = d.Value as ItemSkill;
                    if (ist == null)
                    {
                        print("no itemSkill to put skill "+d.Key);
                    }
                    if (ist != null && ist.itemId == it.id)
                    {
                        it.skills.Add(ist.skill);
                    }
                }
            }else
            {
                print("no item to put skill "+de.Key);
            }
        }
                        
        //ships
        if (shipSkins != null)
        {
            foreach (DictionaryEntry de in shipSkins)
            {
                ShipSkin s = de.Value as ShipSkin;
                Ship sh = ships[s.shipId] as Ship;
                if (sh != null && sh.skinList != null)
                {
                    sh.skinList[s.id] = s;
                }
            }
        }

        foreach (DictionaryEntry de in ships)
        {
            Ship s = de.Value as Ship;
            s.shipClass = shipclass[s.shipClassId] as ShipClass;
            // A skillUlti of 0 or below means no ultimate and leaves special untouched.
            if (s.skillUlti > 0)
            {
                s.special = skills[s.skillUlti] as Skill;
            }
        }
        //player ship owns (inventory)
        foreach (DictionaryEntry entry in aiShips)
        {
            PlayerShip aiShip = entry.Value as PlayerShip;
            aiShip.ship = ships[aiShip.shipId] as Ship;

            if (aiShip.ship != null)
                aiShip.shipclass = aiShip.ship.shipClass;

            //check for skins
            if (aiShip.shipId > 0)
            {
                if (aiShip.ship != null && aiShip.skinId > 0 && aiShip.ship.skinList.ContainsKey(aiShip.skinId))
                {
                    aiShip.skin = aiShip.ship.skinList[aiShip.skinId];
                }

                if (aiShip.note != null && aiShip.note != string.Empty)
                {
                    GameState.aiShipNameList[aiShip.id] = aiShip.note;
                }
            }
        }

        //player item owns (inventory)
        foreach (DictionaryEntry i in aiItems)
        {
            PlayerInventory item = i.Value as PlayerInventory;
            item.SetItem(item.itemId, item.itemType);
        }

        // Fleet ships whose fleet id is not found are skipped. A ship id that is not found leaves
        // fleetShip.ship null, but the entry is still added to the fleet.
        foreach (DictionaryEntry fs in aiFleetShips)
        {
            PlayerFleetShip fleetShip = fs.Value as PlayerFleetShip;
            PlayerFleet fleet = aiFleets[fleetShip.fleetId] as PlayerFleet;

            if (fleet != null)
            {
                PlayerShip ship = aiShips[fleetShip.shipId] as PlayerShip;
                fleetShip.ship = ship;
                fleet.list.Add(fleetShip);
            }
        }

        foreach (DictionaryEntry d in areas)
        {
            Area area = d.Value as Area;
            area.stages.Clear();

            // Every stage is scanned for each area. The fleet lookup runs for all stages whatever
            // their area, so each stage gets the same fleet assigned once per area.
            foreach (DictionaryEntry d2 in stages)
            {
                Stage stage = d2.Value as Stage;
                if (area.id == stage.areaId)
                {
                    area.stages.Add(stage);
                    stage.area = area;
                }

                PlayerFleet f = aiFleets[stage.fleetId] as PlayerFleet;
                stage.fleet = f;
            }
            // Sorts ascending by stageOrder: for example, orders 3, 1, 2 become 1, 2, 3. The
            // difference gives the sign the sort needs.
            area.stages.Sort((s1, s2) => { return s1.stageOrder - s2.stageOrder; });
        }

        // Whichever of this and ReceiveUser finishes last triggers the player/data request.
        initEnemyData = true;
        GetPlayerData();
    }

    #region FBN STUFF
    /// <summary>
    /// With a live Facebook session the profile is fetched directly. Otherwise the signup panels
    /// are hidden while the Facebook login dialog asks for profile, email and friends permissions.
    /// </summary>
    public void LoginToFacebook()
    {
        if (FB.IsLoggedIn)
        {
            GetFacebookUserDetail();
        }
        else
        {
            Utils.HideCanvasGroup(signupCreateMainPanel);
            if (main_panel != null)
            {
                Utils.HideCanvasGroup(main_panel);
            }

            List<string> perms = new List<string>();
            perms.Add("public_profile");
            perms.Add("email");
            perms.Add("user_friends");

            FB.LogInWithReadPermissions(perms, LoginCallback);
        }
    }

    /// <summary>
    /// A cancelled or failed login restores the panels LoginToFacebook hid, so the player can pick
    /// another method.
    /// </summary>
    void LoginCallback(IResult result)
    {
        if (FB.IsLoggedIn)
        {
            GetFacebookUserDetail();
        }
        else
        {
            if (main_panel != null)
            {
                Utils.ShowCanvasGroup(main_panel);
            }
            Utils.ShowCanvasGroup(signupCreateMainPanel);
            print("User cancelled login");
        }

    }

    private void GetFacebookUserDetail()
    {
        if (main_panel != null)
        {
            Utils.ShowCanvasGroup(main_panel);
        }

        // Requests the name, email, id, business token and verified flag that FBGetUserData reads.
        FB.API("/me?fields=name,email,id,token_for_business,verified", HttpMethod.GET, FBGetUserData);
    }

    /// <summary>
    /// Builds the Facebook portal from the Graph response and restarts login with it. The id,
    /// token_for_business, name and verified fields are read unconditionally, so a missing one
    /// throws, while email defaults to empty. Status is set back to ConfigChecked because
    /// OnLoggedIn only proceeds from that stage.
    /// </summary>
    void FBGetUserData(IResult result)
    {
        IDictionary<string, object> resultDict = result.ResultDictionary;
        GameState.mePortalFb = new PlayerPortal();
        GameState.mePortalFb.platform = "FB";
        GameState.mePortalFb.platformId = (string)resultDict["id"];
        GameState.mePortalFb.platformToken = GameState.fbtoken = (string)resultDict["token_for_business"];
        GameState.mePortalFb.name = (string)resultDict["name"];
        GameState.mePortalFb.email = resultDict.ContainsKey("email") ? (string)resultDict["email"] : string.Empty;
        bool isVerified = (bool)resultDict["verified"];
        GameState.mePortalFb.isVerified = isVerified==true?1:0;

        if (GameState.fbtoken != string.Empty)
        {
            PlayerPrefs.SetString("fbtoken", GameState.fbtoken);
        }

        // A non-empty register means an account is being created, so the name field is prefilled
        // with the Facebook name.
        if (register != null && register != string.Empty && txtNewUserName != null)
        {
            txtNewUserName.text = GameState.mePortalFb.name;
        }
        status = PreloadStatus.ConfigChecked;
        OnLoggedIn("FB", GameState.mePortalFb.platformToken);
    }

    /// <summary>
    /// Opens a server session for a platform and token, but only from ConfigChecked. Moving to
    /// FBLogin keeps a second call from starting another session. Saved Facebook and Calbevia
    /// tokens are sent too when present, and the response goes to InitializeUser.
    /// </summary>
    void OnLoggedIn(string platform, string platformToken)
    {
        if (status != PreloadStatus.ConfigChecked)
        {
            return;
        }
        status = PreloadStatus.FBLogin;
        if (errorLabel != null)
        {
            errorLabel.text = Language.Get("INITIALIZE_USER", "General") + "...";
        }
        if (btnRetry != null)
        {
            btnRetry.gameObject.SetActive(false);
        }

        if (main_panel != null)
        {
            Utils.ShowCanvasGroup(main_panel);
        }
        WWWForm form = new WWWForm();
        if (GameState.fbtoken != string.Empty)
        {
            form.AddField("fb_token", GameState.fbtoken);
        }
        if (GameState.calbeviaToken != string.Empty)
        {
            form.AddField("calbevia_token", GameState.calbeviaToken);
        }
        form.AddField("platform_type", platform);
        form.AddField("platform_token", platformToken);

        BgServer.CreatePost("user/initsession2", form)
            .Subscribe
            (
                x => { InitializeUser(x); },
                ex => { BgServer.ErrorResponse(ex, "Error Get Player Init"); }
            );
    }

    /// <summary>
    /// A register field in the response means no account exists for this login. With a Calbevia or
    /// Facebook portal, signup starts immediately; with neither, the guest signup panel lets the
    /// player choose. Either way the saved fleet prefs are blanked. Without register, the returned
    /// session token is kept and the user profile is requested.
    /// </summary>
    void InitializeUser(string res)
    {
        JSONNode data = BgServer.HasError(res);
        if (data == null)
        {
            return;
        }

        if (data["register"] != null)
        {
            register = (string)data["register"];

            Utils.ShowCanvasGroup(signupCreateMainPanel);
            if (GameState.mePortalCalbevia != null)
            {
                ShowCreateNewUser();
                PlayerPrefs.SetString("explore_fleet", string.Empty);
                PlayerPrefs.SetString("pvp_fleet", string.Empty);
            }
            else if(GameState.mePortalFb != null)
            {
                ShowCreateNewUser();
                PlayerPrefs.SetString("explore_fleet", string.Empty);
                PlayerPrefs.SetString("pvp_fleet", string.Empty);
            }
            else
            {
                Utils.ShowCanvasGroup(signup_panel);
                Utils.HideCanvasGroup(create_panel);
                if(signup_guest_panel != null)
                {
                    signup_guest_panel.SetActive(true);
                }
                PlayerPrefs.SetString("explore_fleet", string.Empty);
                PlayerPrefs.SetString("pvp_fleet", string.Empty);
            }
        }
        else
        {
            Utils.HideCanvasGroup(signupCreateMainPanel);
            GameState.token = (string)data["token"];
            GetUser();
        }
    }

    /// <summary>
    /// Needs GameState.token, set by InitializeUser or SignUpUser.
    /// </summary>
    void GetUser()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        BgServer.CreatePost("user/me", form)
            .Subscribe
            (
                x => { ReceiveUser(x); },
                ex => { BgServer.ErrorResponse(ex, "Error Get Player Session"); }
            );
    }

    /// <summary>
    /// Accepts the profile only at FBLogin and moves to PlayerMe. The server's language overrides
    /// the saved one: when they differ, it is saved and mapped back to a SystemLanguage through
    /// SupportedLanguages.
    /// </summary>
    void ReceiveUser(string res)
    {
        //preload has changed status
        if (status != PreloadStatus.FBLogin)
            return;

        JSONNode data = BgServer.HasError(res);

        if (data == null)
        {
            return;
        }

        status = PreloadStatus.PlayerMe;

        if (btnRetry != null)
        {
            btnRetry.gameObject.SetActive(false);
        }

        if (errorLabel != null)
        {
            errorLabel.text = Language.Get("RETRIEVING_USER", "General") + "...";
        }

        Player player = new Player();
        player.init(data);
        GameState.me = player;

        if (GameState.me.language != PlayerPrefs.GetString("Language", string.Empty))
        {
            //Set language preferences and last played language 
            PlayerPrefs.SetString("Language",GameState.me.language);

            //Set selected language for alert message prompt
            foreach (KeyValuePair<SystemLanguage, string> supportedLanguage in Constants.SupportedLanguages) 
            {
                if (supportedLanguage.Value == GameState.me.language)
                {
                    //Set Game State selected language
                    GameState.selectedLang = supportedLanguage.Key;
                    break;
                }
            }

            //Change system language
            if (Constants.SupportedLanguages.ContainsKey(GameState.selectedLang))
            {
                Language.SwitchLanguage(Constants.SupportedLanguages[GameState.selectedLang]);
            }
        }

        GameState.SetEnergyRegenRate();
        BgServer.InitEnergyTimer();

        initPlayerData = true;
        GetPlayerData();
    }

    /// <summary>
    /// Requires both ReceiveUser and SetupEnemyData2 to have finished. The first to finish returns
    /// here, and the second sends the request.
    /// </summary>
    void GetPlayerData()
    {
        if (!initPlayerData || !initEnemyData)
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);

        BgServer.CreatePost("player/data", form)
            .Subscribe
            (
                 xs => { ReceivePlayerData2(xs); },
                 ex => { BgServer.ErrorResponse(ex, "Error Get Player Data"); }
            );
    }

    /// <summary>
    /// Accepts data only at PlayerMe and moves to PlayerData. Combat state is reset before
    /// BgServer.SetupPlayerData2 applies the data, and a false result stops before the ready
    /// screen.
    /// </summary>
    void ReceivePlayerData2(string res)
    {
        //preload has changed status
        if (status != PreloadStatus.PlayerMe)
            return;

        status = PreloadStatus.PlayerData;

        if (btnRetry != null)
        {
            btnRetry.gameObject.SetActive(false);
        }

        if (errorLabel != null)
        {
            errorLabel.text = Language.Get("FINAL_SETUP", "General") + "...";
        }

        CombatState.Init();
        if (BgServer.SetupPlayerData2(res))
        {
            ShowLoggedInUser();
        }
    }

    /// <summary>
    /// Starts the signup request right away through SignupUserButtonClick, then hides the
    /// login-choice panels.
    /// </summary>
    public void ShowCreateNewUser()
    {
        SignupUserButtonClick();
        Utils.HideCanvasGroup(signup_panel);
        Utils.HideCanvasGroup(signupCreateMainPanel);
    }

    public void CancelCreateNewUser()
    {
        Utils.HideCanvasGroup(create_panel);
        Utils.ShowCanvasGroup(signup_panel);
    }

    /// <summary>
    /// Sets callPreload, then either shows the tap-to-start screen at Ready or, when another scene
    /// was requested, loads that scene directly without reaching Ready.
    /// </summary>
    void ShowLoggedInUser()
    {
        GameState.callPreload = true;
        if (GameState.nextScene == null)
        {
            status = PreloadStatus.Ready;

            if (errorLabel != null)
            {
                errorLabel.text = string.Empty;
            }

            if (signedin_label != null)
            {
                signedin_label.text = GameState.me.name;
            }

            if (lblTapToStart != null)
            {
                lblTapToStart.gameObject.SetActive(true);
            }

            if (btnRetry != null)
            {
                btnRetry.gameObject.SetActive(false);
            }

            Utils.HideCanvasGroup(create_panel);
        }
        else
        {
            SceneLoaderController.CallSceneLoader(GameState.nextScene, "preload2", true);
        }
    }

    /// <summary>
    /// Ignored once Ready, so the retry button cannot reset a finished preload.
    /// </summary>
    public void PreloadRetryButtonClick()
    {
        if (status == PreloadStatus.Ready)
            return;

        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        RetryPreload();
    }

    public void CancelSignupUserButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        CancelCreateNewUser();
    }

    public void SignupUserButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        StartSignUpUser();
    }
    public void CalbeviaLoginButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        LoginToCalbevia();
    }

    public void FacebookLoginButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        LoginToFacebook();
    }

    /// <summary>
    /// Clearing both portals makes StartSignUpUser send the device id instead of platform
    /// credentials.
    /// </summary>
    public void GuestLoginButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        GameState.mePortalCalbevia = null;
        GameState.mePortalFb = null;
        ShowCreateNewUser();
    }

    public void StartButtonClick()
    {
        if (status != PreloadStatus.Ready)
            return;

        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        GoToMainMenu();
    }

    /// <summary>
    /// Players with no experience and the tutorial flag at 1 go to the prologue; all others go to
    /// the main menu.
    /// </summary>
    public void GoToMainMenu()
    {
        Utils.HideCanvasGroup(main_panel);
        btnRetry.gameObject.SetActive(false);
        if (GameState.me.xp == 0 && GameState.me.tutorial == 1)
        {
            SceneLoaderController.CallSceneLoader("prologue", string.Empty, true);
        }
        else
        {
            SceneLoaderController.CallSceneLoader("main_menu", "loadmainmenubutton", true);
        }
    }
    #endregion

    #region calbevia
    /// <summary>
    /// Used as the Calbevia close callback; it does nothing when no base panel is assigned.
    /// </summary>
    void ShowBaseUIObject()
    {
        if (!UIBasePanel)
        {
            return;
        }
        Utils.ShowCanvasGroup(UIBasePanel);
    }

    void HideBaseUIObject()
    {
        Utils.HideCanvasGroup(UIBasePanel);
    }

    /// <summary>
    /// With an existing Calbevia token, signup proceeds directly. Otherwise the base UI is hidden
    /// and the Calbevia overlay is opened with callbacks for close, login and its Facebook login.
    /// The callbacks this scene does not use are cleared.
    /// </summary>
    void LoginToCalbevia()
    {
        if (Calbevia.Instance.token != null && Calbevia.Instance.token != string.Empty)
        {
            ShowCreateNewUser();
        }
        else
        {
            HideBaseUIObject();
            Calbevia.Instance.Init(GnDisplayMode.Landscape, Constants.PackageVersion.ToString());
            Calbevia.Instance.calbeviaCanvas.SetActive(true);
            Calbevia.Instance.OnCloseFunc = ShowBaseUIObject;
            Calbevia.Instance.OnLoginFunc = OnCalbeviaLogin;
            Calbevia.Instance.OnRetrieveServerData = null;
            Calbevia.Instance.OnClaimRewardFunc = null;
            Calbevia.Instance.OnPurchaseFunc = null;
            Calbevia.Instance.OnCalbeviaFBLoginFunc = OnCalbeviaFBLogin;
            Calbevia.Instance.OnClaimPromoCodeFunc = null;
            Calbevia.Instance.OnUserNotFoundErrorFunc = null;
            Calbevia.Instance.OnNotifyCountUpdateFunc = null;
            Calbevia.Instance.UpdateLocale(GameState.selectedCalbeviaLangId);

            Calbevia.Instance.Open();
        }
    }

    /// <summary>
    /// Called by Calbevia after login; without a token it only shows an error. With a token it
    /// builds the Calbevia portal and saves the tokens. When no user object is available, it fills
    /// a fixed id with empty name and email. It then restarts the session flow as GB and closes the
    /// overlay.
    /// </summary>
    void OnCalbeviaLogin()
    {
        if(Calbevia.Instance.token == null || Calbevia.Instance.token == string.Empty)
        {
            MessageControllerNew.ShowMessage("Error accessing Calbevia server.\nPlease try again later.", MessageControllerNew.Type.Close, null, null);
        }
        else
        {
            signup_guest_panel.SetActive(false);
            GameState.calbeviaToken = Calbevia.Instance.token;
            GameState.mePortalCalbevia = new PlayerPortal();
            GameState.mePortalCalbevia.platform = "GB";
            GameState.mePortalCalbevia.platformToken = Calbevia.Instance.token;
            if (Calbevia.Instance.user == null)
            {
                GameState.mePortalCalbevia.platformId = "NotNull";
                GameState.mePortalCalbevia.name = string.Empty;
                GameState.mePortalCalbevia.email = string.Empty;
                GameState.mePortalCalbevia.isVerified = 0;
            }
            else
            {
                GameState.mePortalCalbevia.platformId = Calbevia.Instance.user.id + string.Empty;
                GameState.mePortalCalbevia.name = Calbevia.Instance.user.name;
                GameState.mePortalCalbevia.email = Calbevia.Instance.user.email;
                GameState.mePortalCalbevia.isVerified = Calbevia.Instance.user.emailVerified ? 1:0;
            }
            if (Calbevia.Instance.facebookToken != null && Calbevia.Instance.facebookToken != string.Empty)
            {
                GameState.fbtoken = Calbevia.Instance.facebookToken;
                PlayerPrefs.SetString("fbtoken", GameState.fbtoken);
            }
            PlayerPrefs.SetString("calbevia_token", GameState.calbeviaToken);
            PlayerPrefs.Save();

            // Rewound so OnLoggedIn accepts the call even though an earlier session attempt
            // already moved status past ConfigChecked.
            status = PreloadStatus.ConfigChecked;
            OnLoggedIn("GB", GameState.calbeviaToken);
            Calbevia.Instance.Close();
            ShowBaseUIObject();

            Utils.HideCanvasGroup(signup_panel);
        }
    }

    void OnCalbeviaFBLogin()
    {
        Debug.Log("login to Facebook");
    }
    #endregion
    /// <summary>
    /// Requests a new account. Deleting DeviceToken and rerunning SetDeviceId yields a new device
    /// id when the fleet prefs were blanked. The form carries the register value, device model and
    /// language, then the Calbevia portal, else the Facebook portal, else the device id. The signup
    /// button is hidden, and SignUpUser shows it again when the server reports an error.
    /// </summary>
    public void StartSignUpUser()
    {
        PlayerPrefs.DeleteKey("DeviceToken");
        SetDeviceId();
        if (btnSignup != null)
        {
            btnSignup.gameObject.SetActive(false);
        }
        WWWForm form = new WWWForm();
        form.AddField("register", register);
        form.AddField("deviceModel",SystemInfo.deviceModel);
        if (Constants.SupportedLanguages.ContainsKey(GameState.selectedLang))
        {
            form.AddField("lang", Constants.SupportedLanguages[GameState.selectedLang]);
        }

        if (GameState.mePortalCalbevia != null)
        {
            form.AddField("platform", GameState.mePortalCalbevia.platform);
            form.AddField("platformId", GameState.mePortalCalbevia.platformId);
            form.AddField("platformToken", GameState.mePortalCalbevia.platformToken);
            form.AddField("platformName", GameState.mePortalCalbevia.name);
            form.AddField("platformEmail", GameState.mePortalCalbevia.email);
            form.AddField("platformVerified", GameState.mePortalCalbevia.isVerified);
        }
        else if (GameState.mePortalFb != null)
        {
            form.AddField("platform", GameState.mePortalFb.platform);
            form.AddField("platformId", GameState.mePortalFb.platformId);
            form.AddField("platformToken", GameState.mePortalFb.platformToken);
            form.AddField("platformName", GameState.mePortalFb.name);
            form.AddField("platformEmail", GameState.mePortalFb.email);
            form.AddField("platformVerified", GameState.mePortalFb.isVerified);
        }
        else
        {
            form.AddField("device", GameState.deviceId);
        }

        BgServer.CreatePost("user/new_autoname", form)
            .Subscribe
            (
                x => { SignUpUser(x); },
                ex => { BgServer.ErrorResponse(ex, "Error Create New Player"); }
            );
    }
	/// <summary>
	/// Parses the signup response and returns null, after showing a message, when it contains an
	/// error field. The name-taken case gets a localized prompt, and any other msg is shown as an
	/// error. A response that parses to null is returned as null.
	/// </summary>
	public JSONNode CreateAccountPassedCheck(string res)
	{
		JSONNode data = JSONNode.Parse(res);
		if (data != null && data["error"] != null)
		{
			string errorMsg = data["msg"].Value;
			switch (errorMsg) {
			case "Name already exists.":
				MessageControllerNew.ShowMessage(Language.Get ("NAME_ALREADY_IN_USE","General") + ".\n" 
				                                 + Language.Get ("PLEASE_ENTER_A_DIFFERENT_NAME","General") + ".", MessageControllerNew.Type.Close);
				break;
			default:
				MessageControllerNew.ShowMessage(errorMsg, MessageControllerNew.Type.Error);
				break;
			}

			return null;
		}
		return data;
	}
    /// <summary>
    /// On failure only the signup button is restored. On success the session token is kept, and a
    /// server-issued device token is saved when present, so later launches reuse it through
    /// SetDeviceId. The user is then loaded.
    /// </summary>
    void SignUpUser(string res)
    {
		JSONNode data = CreateAccountPassedCheck (res);
		if (data == null) {
			if (btnSignup != null) {
				btnSignup.gameObject.SetActive (true);
			}
			return;
		}

		Utils.HideCanvasGroup (signupCreateMainPanel);
		GameState.token = (string)data ["token"];
		if (data ["device_platform_token"] != null) 
		{
			PlayerPrefs.SetString ("DeviceToken", (string)data ["device_platform_token"]);
			PlayerPrefs.Save ();
		}
        GetUser();
    }

    void Update()
    {
        // Escape closes the first open layer: the Calbevia overlay, then the create panel, which
        // counts as open at full alpha. While a message is active nothing happens; otherwise the
        // app quits.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (Calbevia.Instance && Calbevia.Instance.isOpen)
            {
                Calbevia.Instance.Close();
            }else
            if (create_panel.alpha==1) {
                CancelCreateNewUser();
			}else if (MessageControllerNew.isActive){
				return;
            }else{
                print("preload quit called");
                Application.Quit();
            }
        }
    }

    // Update UI translations
    public void UpdateUITranslations(){

        // Preload Controller UI ------------------
        try{
            // Only texts on active objects are updated, and inactive ones keep their old text. Any
            // exception, such as one from an unassigned field, is logged and skips the remaining
            // assignments.
            if(txtAccountLoginTitle.gameObject.activeInHierarchy){
                txtAccountLoginTitle.text = Language.Get("ACCOUNT_CREATION", "General");
            }

            if(txtPleaseSelect.gameObject.activeInHierarchy){
                txtPleaseSelect.text = Language.Get("PLEASE_SELECT_A_LOGIN_METHOD", "General");
            }
            if(txtGuestAccountButton.gameObject.activeInHierarchy){
                txtGuestAccountButton.text = Language.Get("GUEST_ACCOUNT", "General");
            }

            if(txtYouWillNot.gameObject.activeInHierarchy){
                txtYouWillNot.text = Language.Get("YOU_WILL_NOT_BE_ABLE_TO_RETRIEVE_YOUR_ACCOUNT", "General");
            }

            if(txtRecommended.gameObject.activeInHierarchy){
                txtRecommended.text = "(" + Language.Get("RECOMMENDED", "General") + ")\n" + Language.Get("SIGN_UP_WITH_CALBEVIA_TO_SAVE_PROGRESS", "General") + ".";
            }

            if(txtReload.gameObject.activeInHierarchy){
                txtReload.text = Language.Get("RELOAD", "General");
            }

            if(txtCreateTitle.gameObject.activeInHierarchy){
                txtCreateTitle.text = Language.Get("ACCOUNT_CREATION", "General");
            }

            if(txtEnterName.gameObject.activeInHierarchy){
                txtEnterName.text = Language.Get("ENTER_YOUR_NAME", "General");
            }

            if(txtUserName.gameObject.activeInHierarchy){
                txtUserName.text = Language.Get("USER_NAME", "General");
            }

            if(txtMaxCharacters.gameObject.activeInHierarchy){
                // The localized pattern receives 12 as its first format argument.
                txtMaxCharacters.text = string.Format(Language.Get("MAX_CHARACTERS", "General"),12);
            }

            if(txtConfirm.gameObject.activeInHierarchy){
                txtConfirm.text = Language.Get("CONFIRM", "General");
            }
            // Set whether or not the label is active, so the text is ready when ShowLoggedInUser
            // shows it.
            lblTapToStart.text = Language.Get("TAP_TO_START_GAME", "General");
        // ----------------------------------------
        }catch(Exception error){
            Debug.LogWarning(error);
        }
    }
}
