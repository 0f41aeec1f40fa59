/*
 * Sets up the ship-combat scene and holds its shared state. Awake registers the singleton and
 * shows the scene loader at its first progress step. Start then prepares, in order: speed,
 * auto-play and camera settings; the hardcoded special-skill tables; two fallback weapons built
 * from inline JSON; and the hidden end and action panels. It finishes by setting game_state to
 * "init" and starting the InitSpaceScene coroutine. The sceneLoadingStage counter and game_state
 * link these steps, and the skill tables are filled before that coroutine starts.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;

public partial class Combat2 : MonoBehaviour {

	/// <summary>
	/// Static handle to the live instance, assigned in Awake. If two instances ever wake, the one
	/// that wakes last holds it.
	/// </summary>
	public static Combat2 current;

	/// <summary>
	/// Set to 0 in Awake and raised to 1 at the very end of Start, after the space-scene coroutine
	/// has been started.
	/// </summary>
	private int sceneLoadingStage;

	//********* UI **********
	public GameObject shipStatusPanel;
	public GameObject popupTextPanel;
	public CanvasGroup actionPanel;
	public GameObject basicAtkPanel;
	public GameObject ultiPanel;
	public GameObject defendPanel;
	public GameObject[] weaponPanels;
	public CanvasGroup endPanel;
	public Image fadeWhiteImage;
	public CanvasGroup optionsPanel;
	public Text combatSpeedLabel;
	public Image toggleAutoPlayIcoOn;
	public Image toggleAutoPlayIcoOff;
	public Text toggleCutsceneBtnLabel;
	public Text toggleActionTimerDisplayBtnLabel;
	public Text quitCombatBtnLabel;
	private bool isShowingMoreOptions;
	//***********************

	//********* Action Info UI **********
	public CanvasGroup actionInfoPanel;
	public Text actionNameLabel;
	public Text actionDelayLabel;
	public Text actionCooldownLabel;
	public Text actionDelayText;
	public Text actionCooldownText;
	public Text actionDescriptionLabel;
	//***********************

	public GameObject targetIndicator;
	private GameObject attackIndicator;			// current
	private GameObject attackIndicatorEnemy;	// opponent's 

	private float attackIndicatorAnimationOffset = 0f;

	private string JSON_anim_string;
	private JSONClass anim_data;
	
	public GameObject[] leftFormation;
	public GameObject[] rightFormation;

	private ShipCombat[] leftChars;
	private ShipCombat[] rightChars;
	private ShipCombat[] chars;
	private int totalCount;
	private int playerCount;
	private int enemyCount;
	private int char_active;
	/// <summary>
	/// Phase name kept as plain text. Start sets it to "init" just before the scene coroutine
	/// begins.
	/// </summary>
	private string game_state;

	public Vector3 defaultCamPos;
	public Quaternion defaultCamRotation;
	public Vector3 defaultLookAt;
	public float defaultFov;
	public const float DEFAULT_FOV = 45f;
	public const float DEFAULT_ORTHOGRAPHIC_SIZE = 5f;
	private SmoothFollowCSharp cameraFollowScript;

	public const int MAX_ROW = 3;
	public const int MAX_COL = 3;


	public CanvasGroup damageInfoPanel;
	public GameObject[] allDamageInfoArray;
	public GameObject damageInfoResetPos;
	public GameObject[] damageInfoTweenPosArray;
	/// <summary>
	/// Index into allDamageInfoArray. It starts at the first entry.
	/// </summary>
	private int currentDamageInfoIndex = 0;

	/// <summary>
	/// HideInInspector keeps this out of the Unity inspector, but it stays public and serialized,
	/// so its default of true still applies in every instance.
	/// </summary>
	[HideInInspector]
	public bool interuptResetCameraCouroutine = true;

	// config: hardcoded for now
	private Dictionary<int, string> HARDCODED_SHIP_SPECIAL_NAME;
	/// <summary>
	/// These tables form one config keyed by special-skill id. The dictionaries map an id to its
	/// name, cast time or cooldown, and the lists act as membership sets for flags. Dictionary.Add
	/// throws ArgumentException on a repeated key, so each id may be added only once per
	/// dictionary. The lists accept repeats without error. The fields are only created in Start, so
	/// they are null before Start runs.
	/// </summary>
	private Dictionary<int, float>  HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME;
	private Dictionary<int, float>  HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME;
	private List<int> HARDCODED_SHIP_SPECIAL_IMPLEMENTED;
	private List<int> HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING;
	private List<int> HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP;
	private List<int> HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY;
	private List<int> HARDCODED_SHIP_SPECIAL_IS_HEALING;

	//*********************************************

	private Weapon MechaPhysicalWeapon;
	/// <summary>
	/// Two shared weapons built in Start from inline JSON: one with DamageType 1 and one with
	/// DamageType 2.
	/// </summary>
	private Weapon MechaEnergyWeapon;

	//**********************
	private string combatKey;
	public CombatEndPanelUnityUI cep;

	public GameObject SkillEffectPanel;
	public Text SkillEffectShipLabel;
	public Text SkillEffectLabel;
	public Text SkillEffectText;

	public GameObject LoadingAnimationPanel;
	public Text LoadingAnimationText;

	private LineRenderer lr;
	private LineRenderer lrEnemy;

	public const float WEAPON_TRAVEL_DISTANCE = 10.0f;

	/// <summary>
	/// Combat speed is bounded to the range 1 to 3 by these two constants.
	/// </summary>
	private const float MIN_COMBAT_SPEED = 1f;
	private const float MAX_COMBAT_SPEED = 3f;

	private bool isSkipCutsceneFlg;
	private bool isAutoPlayFlg;
	private bool hasEndCombatTriggered;

	private CameraSequence receiveDmgCamSeqGeneral;
	private CameraSequence receiveDmgCamSeqBattleship;
	private CameraSequence receiveDmgCamSeqCorvette;

	public GameObject spaceSceneHolder;

	private float firingDelay;
	private bool isAwaitingPlayerCommand;
	private bool isAwaitingBasicAtkCutscene;
	private bool isAwaitingSpecialAtkCutscene;

	public Animator MoreOptionsAnimator;

	/// <summary>
	/// Buttons looked up by a string key.
	/// </summary>
	private Dictionary<string, Button> UIDictonary;

	private int combatTutorialProgress;
	public GameObject tutorialArrowPanel;
	private bool isCombatTutorial;
	private bool isCombatTutorial2;
	private bool isCombatTutorialBtnMode;
	public DialogueDatabase tutorialEn;
	public DialogueDatabase tutorialJp;
	public DialogueDatabase tutorialZhtw;
	private UnityAction tutorialClickAction;

	/// <summary>
	/// Shake strength of 0.5 on each axis.
	/// </summary>
	private Vector3 cameraShakeAmount = new Vector3(0.5f, 0.5f, 0.5f);

	private bool isShowingActionTimer = true;

	/// <summary>
	/// Starts at 1 and is not changed in Awake or Start.
	/// </summary>
	private float combatStartDelay = 1f;

	/// <summary>
	/// Created at declaration, so both queues are empty lists rather than null from the moment the
	/// component exists.
	/// </summary>
	private List<ActionSeqData> queuedAutoAtkList = new List<ActionSeqData>();
	private List<ActionSeqData> queuedSpecialAtkList = new List<ActionSeqData>();

	/// <summary>
	/// Unity runs Awake before any Start, so other scripts can already reach Combat2.current in
	/// their own Start. Awake also resets the loading stage and shows the loader at 0.1 progress.
	/// </summary>
	private void Awake(){
		current = this;
		sceneLoadingStage = 0;
		SceneLoaderController.Init(false);
		SceneLoaderController.ShowLoaderProgress(0.1f, false);
	}

// Use this for initialization
void Start () {
	// Clears the end-of-combat state so a fresh combat begins with none recorded.
	combatEndState = string.Empty;

	Screen.sleepTimeout = SleepTimeout.NeverSleep; //Sleep disable
	ResetScreenSleepTimeoutCoroutine();

	// These three setup calls run before the skill tables are built, and they do not depend on
	// them.
	initCombatSpeed();

	initAutoPlaySettings();

	InitCameraSequences();

	// All eight collections are created here, before any entry is added. Adding an entry to a null
	// field would throw a NullReferenceException.
	HARDCODED_SHIP_SPECIAL_NAME = new Dictionary<int, string>();
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME = new Dictionary<int, float>();
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME = new Dictionary<int, float>();
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED = new List<int>();
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING = new List<int>();
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP = new List<int>();
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY = new List<int>();
	HARDCODED_SHIP_SPECIAL_IS_HEALING = new List<int>();

	// Id 88 shows every flag a damaging skill can carry: it needs a target, may target one ship,
	// and defaults to the enemy with the lowest HP. It has a cast time of 0 and a cooldown of 2.
	HARDCODED_SHIP_SPECIAL_NAME.Add(88,  "Inferno Bomb");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(88, 0.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(88, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(88);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(88);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(88);
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(88);

	// Id 90 is flagged as healing as well as targeted, but it is not in the lowest-HP-enemy list.
	HARDCODED_SHIP_SPECIAL_NAME.Add(90,  "Reconstruct Ray");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(90, 0.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(90, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(90);
	HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(90);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(90);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(90);

	// Id 91 is added only to the name, time and implemented tables. Any membership check on the
	// targeting or healing lists is therefore false for it.
	HARDCODED_SHIP_SPECIAL_NAME.Add(91,  "Rocket Typhoon");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(91, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(91, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(91);

	// Id 93 has both its cast time and its cooldown set to 3.
	HARDCODED_SHIP_SPECIAL_NAME.Add(93,  "Full Auto");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(93, 3.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(93, 3f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(93);

	// Id 120 requires targeting but is absent from the specific-ship list.
	HARDCODED_SHIP_SPECIAL_NAME.Add(120, "Barrier Rush");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(120, 2.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(120, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(120);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(120);

	HARDCODED_SHIP_SPECIAL_NAME.Add(87, "Ruby Ray");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(87, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(87, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(87);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(87);

	HARDCODED_SHIP_SPECIAL_NAME.Add(139, "Abduct");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(139, 0.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(139, 3f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(139);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(139);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(139);

	HARDCODED_SHIP_SPECIAL_NAME.Add(133, "Shield Overcharge");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(133, 0.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(133, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(133);

	HARDCODED_SHIP_SPECIAL_NAME.Add(92, "Broadside Barrage");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(92, 2.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(92, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(92);

	// Id 94 carries the same three targeting flags as 88, with a cast time of 2 and a cooldown of
	// 3.
	HARDCODED_SHIP_SPECIAL_NAME.Add(94, "Planet Buster");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(94, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(94, 3f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(94);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(94);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(94);
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(94);

	HARDCODED_SHIP_SPECIAL_NAME.Add(89, "Juggernaut Ram");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(89, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(89, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(89);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(89);

	HARDCODED_SHIP_SPECIAL_NAME.Add(112, "Bullet Hell");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(112, 0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(112, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(112);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(112);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(112);
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(112);

	// Id 113 has a cooldown of 1, which is shorter than its cast time of 1.5.
	HARDCODED_SHIP_SPECIAL_NAME.Add(113, "Siege Cannon");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(113, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(113, 1f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(113);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(113);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(113);
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(113);

	HARDCODED_SHIP_SPECIAL_NAME.Add(132, "Super Mass Cannon");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(132, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(132, 3f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(132);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(132);

	HARDCODED_SHIP_SPECIAL_NAME.Add(114, "EMP Shockwave");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(114, 1f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(114, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(114);

	HARDCODED_SHIP_SPECIAL_NAME.Add(119, "Dark Matter Cannons");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(119, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(119, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(119);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(119);

	HARDCODED_SHIP_SPECIAL_NAME.Add(115, "Stinger");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(115, 0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(115, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(115);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(115);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(115);
	HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(115);

	HARDCODED_SHIP_SPECIAL_NAME.Add(149, "Plasma Wave Cannon");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(149, 1.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(149, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(149);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(149);
	
	HARDCODED_SHIP_SPECIAL_NAME.Add(148, "Defensive Matrix");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(148, 1f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(148, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(148);

	// Id 147 reuses the name given to id 90. Names need not be unique, because only the integer id
	// is the key.
	HARDCODED_SHIP_SPECIAL_NAME.Add(147, "Reconstruct Ray");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(147, 0.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(147, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(147);
	HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(147);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(147);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(147);

	// Id 150 is a healing skill with cast time 0.5 and cooldown 1.
	HARDCODED_SHIP_SPECIAL_NAME.Add(150, "Repair Ray");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(150, 0.5f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(150, 1f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(150);
	HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(150);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(150);
	HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(150);

	HARDCODED_SHIP_SPECIAL_NAME.Add(152, "Energy Barrage");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(152, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(152, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(152);

	HARDCODED_SHIP_SPECIAL_NAME.Add(153, "Space Strike");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(153, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(153, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(153);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(153);

	// Id 185 has a cast time of 0 and a cooldown of 3, with no targeting flags.
	HARDCODED_SHIP_SPECIAL_NAME.Add(185, "Blade Breaker");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(185, 0.0f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(185, 3f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(185);

	HARDCODED_SHIP_SPECIAL_NAME.Add(186, "Lightning Storm");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(186, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(186, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(186);

	HARDCODED_SHIP_SPECIAL_NAME.Add(187, "Bombing Run");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(187, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(187, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(187);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(187);

	HARDCODED_SHIP_SPECIAL_NAME.Add(189, "Devastator Cannons");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(189, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(189, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(189);

	HARDCODED_SHIP_SPECIAL_NAME.Add(190, "Ray Storm");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(190, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(190, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(190);

	HARDCODED_SHIP_SPECIAL_NAME.Add(191, "Spectral Cannon");
	HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(191, 2f);
	HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(191, 2f);
	HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(191);
	HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(191);

	// Both weapon specs fire 15 shots with a 0.05 delay between them and a travel time of 0.5.
	// They differ in DamageType and prefab names. The energy spec has no SfxExplosion key.
	string physicalWeaponJson = "{\"DamageType\":1,\"Density\":1,\"TotalShot\":15,\"DelayTime\":0.05,\"TravelTime\":0.5,\"PrefabOnshoot\":\"fx_MiningunMuzzleFlash\",\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxWeapon\":\"\",\"SfxExplosion\":\"explosion\"}";
	string energyWeaponJson = "{\"DamageType\":2,\"Density\":1,\"TotalShot\":15,\"DelayTime\":0.05,\"TravelTime\":0.5,\"PrefabOnshoot\":\"fx_MiningunMuzzleFlash\",\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxWeapon\":\"\"}";

	// Both strings are constants, so parsing them yields the same nodes on every run.
	JSONNode physicalJSON = SimpleJSON.JSON.Parse(physicalWeaponJson);
	JSONNode energyJSON = SimpleJSON.JSON.Parse(energyWeaponJson);

	// Each Weapon is constructed and then initialised from its parsed node. The init call must run
	// before the weapon is used.
	MechaPhysicalWeapon = new Weapon();
	MechaPhysicalWeapon.init(physicalJSON);
	MechaEnergyWeapon = new Weapon();
	MechaEnergyWeapon.init(energyJSON);

	//***************
	ResetDamageInfoPanel();

	// The end panel is first hidden through its CanvasGroup and then deactivated, so it stays
	// invisible and inactive until the combat ends.
	Utils.HideCanvasGroup(endPanel);
	endPanel.gameObject.SetActive(false);

	initUITranslations();

	// Combat starts with the action controls hidden.
	ShowActionUI(false);

	// StartCoroutine runs InitSpaceScene synchronously up to its first yield. game_state must
	// therefore already be "init" when that first part of the coroutine reads it.
	game_state = "init";
	StartCoroutine(InitSpaceScene());
	// This increment runs only after the coroutine reaches its first yield. Any code the coroutine
	// runs before that yield sees stage 0, and later code sees 1.
	sceneLoadingStage++;
}
}
