/*
 * Holds one ship's combat state: the equipped inventory, the stats derived from it, the live hp,
 * shield and action values, the UI handles that show them, and the skill effects sorted into lists
 * by when they fire. Init builds stats in a fixed order. It starts from the ship's base values,
 * adds equipment, then adds passive stat effects, copies the totals into fields, fills hp and
 * shield to max and caps the result. Because of this, ship, level, the inventory fields and any
 * AddEffects calls must be in place before Init. During combat, UpdateCooldown ticks turn-based
 * cooldowns and durations, and UpdateSkillCooldownTime ticks second-based ones. Action builds up
 * through AddShipAction until it reaches currentMaxAction, and each change refreshes the countdown
 * label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ShipCombat {
	public long 							id;
	public Player							player;
	public Ship								ship;
	public ShipClass 						shipclass;
	public int 								skinId;
	public ShipSkin 						skin;	
	public int								xp;
	public int								level;
	public int 								status;
	public int 								row;
	public int 								col;
	public PlayerInventory 					shipArmor;
	public PlayerInventory 					shipShield;
	public PlayerInventory 					shipEngine;
	public List<PlayerInventory>	 		shipWeapons;
	public List<PlayerInventory>			shipCrews;
	public List<ShipEquip>					shipEquips;
	public Crew								mainCrew;
	public bool								isWarpingIn = true;
	public const int 						MAX_EQUIP_SLOTS = 5;
	public ShipCombat 						target;
	public ShipCombat 						lastBasicAttackTarget;
	public ShipCombat 						lastSpecialTarget;
	public GameObject 						go;
	public GameObject						shipGo;
	public GameObject 						chargingEffect;
	public FloatText 						floatText;
	/// <summary>
	/// Keyed by capitalized names such as "HP", "Power" and "Shield". It is rebuilt on each Init,
	/// and stat effects may add keys of their own through their actionTarget.
	/// </summary>
	private Dictionary<string, float> 		stats = new Dictionary<string, float>();
	public string							shipName;
	public string							charType;			// player, monster				
	public int								charId;				// player = 1~5, monster = 0~MAX_MOB (len of moblist)	
	public string							charState;			// sit, attack, idle, attacked
	public bool 							turnCompleted;
	public Vector3							originPosition;
	public Quaternion						originRotation;
	public GameObject 						statusPanel;
	public Slider							hpBar;
	public Slider							shieldBar;
	public Slider							actionBar;
	public int[]							skills;
	public bool 							deactivated;
	public int								currentQueuedActionType;

	/// <summary>
	/// calculateStats sets hp, displayHp and displayHpTarget to hpMax in one step, and does the
	/// same for the three shield values.
	/// </summary>
	public float							displayHp;
	public float							displayHpTarget;
	public float							displayShield;
	public float							displayShieldTarget;
	public float							displayCharge;

	/// <summary>
	/// setEffect fills these lists from each effect's trigger. effectStats is read only once, by
	/// initSkillStats during Init.
	/// </summary>
	public List<CombatEffect>				effectStats;
	public List<CombatEffect>				effectStartTurn;
	public List<CombatEffect>				effectStartAttack;
	public List<CombatEffect>				effectEndAttack;
	public List<CombatEffect>				effectStartDefend;
	public List<CombatEffect>				effectEndDefend;
	public List<CombatEffect>				effectOnAttackHit;
	public List<CombatEffect>				effectOnDefendHit;

	/// <summary>
	/// multiplierHealHpShield scales positive amounts in HealShield. ResetTempEffects puts both
	/// heal multipliers back to 1, while the two ulti multipliers come from stats in
	/// calculateStats.
	/// </summary>
	public float 							multiplierHealHp = 1;
	public float							multiplierHealHpShield = 1;
	public float 							multiplierUltiCooldown = 1;
	public float 							multiplierUltiDelay = 1;

	public float							hp;
	public float							shieldHp;
	public float							hpLeft;
	/// <summary>
	/// Counted in turns. UpdateCooldown lowers it by one per call and copies it into
	/// CombatSkill.session.
	/// </summary>
	public float							ultiCooldown;

	public float							hpMax;
	public float							shieldHpMax;
	public float							armor;
	public float							resist;
	public float							speed;
	public float							evasion;
	public float							accuracy;
	public float							shieldRegen;
	public float							power;
	public float 							critical;		// % chance to crit: 0 - 100%
	public float							action;
	/// <summary>
	/// The threshold that IsShipActionReady compares action against. Init resets it to
	/// CombatUtil.BASIC_ATK_MAX_ACTION.
	/// </summary>
	public float							currentMaxAction;
	public float							damage;
	/// <summary>
	/// PerformDefendAction sets it to 0.2, and ResetTempEffects clears it.
	/// </summary>
	public float 							defendEvasionBonus;

	/// <summary>
	/// ResetWeaponDamageDealtCounter zeroes all four totals together.
	/// </summary>
	public float							totalWeaponDamageAll;
	public float							totalWeaponDamageDealtPhysical;
	public float							totalWeaponDamageDealtEnergy;
	public float							totalWeaponDamageDealtExplosive;

	public Vector3 							shieldScale = new Vector3(2.0f, 2.0f, 2.0f);
	public CombatEffect 					ulti;
	public CombatActivatableSkill 			ulti1;
	public CombatShipStatusUnityUIScript 	shipStatusScript;

	// flags
	public bool 							ShipSpecialActivatedFlg = false;
	public bool 							IsScheduledToExplode = false;

	public string 							ShipSpecialName = string.Empty;
	public string 							ShipSpecialIconName = string.Empty; 

	public int 								ShipSpecialRequiredCooldown = 99;

	/// <summary>
	/// Cached by UpdateActionCountdown from GetShipActionDelay, with NaN replaced by 0.
	/// </summary>
	public float 							timeUntilNextAction;

	/// <summary>
	/// Keys here are lower-case field names such as "hp" and "shieldHp". They do not match the
	/// capitalized keys of the stats dictionary.
	/// </summary>
	public static Dictionary<string, bool> needsFloor = new Dictionary<string, bool>() {
		{"hp", true}, 
		{"armor", false}, 
		{"resist", false}, 
		{"speed", false}, 
		{"evasion", false}, 
		{"accuracy", false}, 
		{"shieldHp", true},
		{"shieldRegen", true},
		{"power", true}, 
		{"critical", false}, 
		{"action", false}, 
		{"multiplierHealHp", false},
		{"multiplierHealHpShield", false},
		{"multiplierUltiCooldown", false},
		{"multiplierUltiDelay", false},
		{"damage", true}
	};

	/// <summary>
	/// Allocates every list up front so Count, Add and foreach on them cannot hit null. Object
	/// references such as ship, ulti1 and the UI fields stay null until assigned.
	/// </summary>
	public ShipCombat() {
		shipWeapons = new List<PlayerInventory>();
		shipCrews = new List<PlayerInventory> () ;
		shipEquips = new List<ShipEquip>();	
		effectStats =  new List<CombatEffect>();
		effectStartTurn = new List<CombatEffect>();
		effectStartAttack = new List<CombatEffect>();
		effectEndAttack = new List<CombatEffect>();
		effectStartDefend = new List<CombatEffect>();
		effectEndDefend = new List<CombatEffect>();
		effectOnAttackHit = new List<CombatEffect>();
		effectOnDefendHit = new List<CombatEffect>();
	}
	
	/// <summary>
	/// Prefers the skin's icon, then the ship's prefab name, and gives an empty string when neither
	/// is set.
	/// </summary>
	public string Icon {
		get {
			if(skin != null) {
				return skin.icon;
			} else if(ship != null) {
				return ship.shipPrefab;
			} else {
				return String.Empty;
			}
		}
	}
	
	/// <summary>
	/// Ships whose id is in GameState.aiShipNameList are localized under the key "SHIP" plus the
	/// id, for example "SHIP12", with the list's name passed as the fallback. Every other ship
	/// defers to ship.translatedName(), which needs ship to be non-null.
	/// </summary>
	public string TranslatedName {		
		get {
			if(GameState.aiShipNameList.ContainsKey(id)){
				string result = GameState.aiShipNameList[id];
				string tableName = "Ships and Specials";
				string name = "SHIP"+id;
				if(name != string.Empty && tableName != string.Empty){
					result = LocalizationPackage.Language.Get (name, tableName, GameState.aiShipNameList[id]);
				}
				return result;
			} else {
				return ship.translatedName();
			}
		}
	}

	/// <summary>
	/// Puts nulls first, then sorts by ascending itemOrder. Two non-null equips with equal
	/// itemOrder compare as -1, not 0.
	/// </summary>
	private static int SortShipEquip(ShipEquip x, ShipEquip y) {
		if ( x == null ) {
			if ( y == null ) {
				return 0;
			}
			return -1;
		} else {
			if ( y == null ) {
				return 1;
			} else {
				if ( x.itemOrder > y.itemOrder ) {
					return 1;
				} else {
					return -1;
				}
			}
		}
	}

	public void Init(GameObject go) {
		this.go = go;
		originPosition = go.transform.position;
		originRotation = go.transform.rotation;
		turnCompleted = true;
		deactivated = false;

		// Clearing matters because initSkillStats adds with += onto existing keys. Without it, a
		// second Init would stack effect bonuses on top of the last run's extra keys.
		this.stats.Clear ();

		// The order is required. The += calls in initEquipStats throw on a key that initShipStats
		// has not created yet. initSkillStats runs after equipment so that valueOf can scale by
		// the full totals, and calculateStats reads only the finished dictionary.
		initShipStats ();
		initEquipStats ();
		initSkillStats ();
		calculateStats ();

		// Set after calculateStats, which has just zeroed action, so the ship starts with an empty
		// bar against the basic-attack threshold.
		currentMaxAction = CombatUtil.BASIC_ATK_MAX_ACTION;
		currentQueuedActionType = (int)CombatUtil.QueuedActionType.None;
		// Lifts speed to CombatUtil.MIN_SHIP_SPEED and clears any negatives that equipment or
		// effects may have produced.
		capStats ();
	}

	private void initShipStats() {

		// basic ship stats
		stats ["HP"] = ship.baseHp + (level * ship.levelHp);
		stats ["Armor"] = ship.baseArmor;
		stats ["Resist"] = ship.baseResist;
		stats ["Speed"] = ship.baseSpeed;
		stats ["Evasion"] = ship.baseEvasion;
		// Accuracy, Shield and Recovery start at zero and come only from equipment. The two ulti
		// entries start at 1, a neutral multiplier that effects can add to.
		stats ["Accuracy"] = 0;
		stats ["Power"] = ship.baseCharge + (level * ship.levelCharge);
		stats ["Critical"] = ship.baseCritical;
		stats ["Shield"] = 0;
		stats ["Recovery"] = 0;
		stats ["UltiCooldown"] = 1;
		stats ["UltiDelay"] = 1;
	}

	private void initEquipStats() {
		
		// EQUIPMENT STATS
		// weapons - has its own order 
		foreach(PlayerInventory w in shipWeapons) {
			if(w != null && w.item != null) {
				Weapon wp = w.item as Weapon;
					
				stats["Speed"] += wp.Speed(w.level, w.rarity);
			}
		}
		
		// armor
		if (shipArmor != null && shipArmor.item != null) {
			// Hp, Defense, Resist and Speed scale with the item's level and rarity. Evasion,
			// shieldHp and recoveryRate are flat values on the item.
			Armor ar = shipArmor.item as Armor;
			stats["HP"] += ar.Hp(shipArmor.level, shipArmor.rarity);
			stats["Armor"] += ar.Defense(shipArmor.level, shipArmor.rarity);
			stats["Resist"] += ar.Resist(shipArmor.level, shipArmor.rarity);
			stats["Speed"] += ar.Speed(shipArmor.level, shipArmor.rarity);
			stats["Evasion"] += ar.evasion;
			stats["Shield"] += ar.shieldHp;
			stats["Recovery"] += ar.recoveryRate;
		}
				
		// shield
		if(shipShield != null && shipShield.item != null) {
			Shield sh = shipShield.item as Shield;
			stats["Shield"] += sh.ShieldHp(shipShield.level, shipShield.rarity);
			stats["Recovery"] += sh.RecoveryRate(shipShield.level, shipShield.rarity);
			stats["Speed"] += sh.Speed(shipShield.level, shipShield.rarity);
			stats["Evasion"] += sh.evasion;
			stats["Armor"] += sh.armor;
			stats["Resist"] += sh.resist;
		}
		
		// engine
		if(shipEngine != null && shipEngine.item != null) {
			Engine eng = shipEngine.item as Engine;
			stats["Speed"] += eng.Speed(shipEngine.level, shipEngine.rarity);
			stats["Evasion"] += eng.Evasion(shipEngine.level, shipEngine.rarity);
			stats["Power"] += eng.Capacity(shipEngine.level, shipEngine.rarity);
			stats["Shield"] += eng.shieldHp;
			stats["Recovery"] += eng.recoveryRate;
		}
		
		// crew
		foreach(PlayerInventory w in shipCrews) {
			if(w != null && w.item != null) {
				Crew cr = w.item as Crew;
				stats["HP"] += cr.Hp(w.level, w.rarity);
				stats["Speed"] += cr.Initiative(w.level, w.rarity);
				stats["Evasion"] += cr.Evasion(w.level, w.rarity);
				stats["Accuracy"] += cr.Accuracy(w.level, w.rarity);
				stats["Shield"] += cr.Shield(w.level, w.rarity);
				stats["Critical"] += cr.Critical(w.level, w.rarity);
			}
		}
	}

	private void initSkillStats() {
		// SKILL STATS: effectStats 
		int count = effectStats.Count;
		for (int i = 0; i < count; i++) {
			CombatEffect c = effectStats [i];
			SkillEffect se = c.effect;
			// amt is effectValueBase plus either effectValue alone or effectValue times the
			// current stat named by valueOf. For example, base 10, value 0.1 and valueOf "HP" at
			// 1200 give 10 + 120 = 130. A valueOf key missing from stats throws
			// KeyNotFoundException.
			float amt = se.effectValueBase + (se.valueOf == null || se.valueOf == string.Empty ? se.effectValue : se.effectValue * stats[se.valueOf]);
				
			// Effects apply in list order to the live dictionary, so a later effect scaled by "HP"
			// sees HP already raised by an earlier one. A target name that calculateStats never
			// reads becomes a new key with no effect on the fields.
			if(stats.ContainsKey (se.actionTarget)) {
				stats [se.actionTarget] += amt;
			} else {
				stats [se.actionTarget] = amt;				
			}
		}
	}

	private void calculateStats() {
		// update the ship stats		
		hpMax = (int) Mathf.Round (stats["HP"]);
		armor = stats["Armor"];
		resist = stats["Resist"];
		speed = stats["Speed"];
		evasion = stats["Evasion"];
		accuracy = stats["Accuracy"];
		power = (int) Mathf.Round (stats["Power"]);
		critical = stats["Critical"];
		shieldHpMax = (int) Mathf.Round (stats["Shield"]);
		shieldRegen = (int) Mathf.Round (stats["Recovery"]);
		multiplierUltiCooldown = stats["UltiCooldown"];
		multiplierUltiDelay = stats["UltiDelay"];

		// Starting combat at full hp and shield, with an empty action bar.
		hp = displayHp = displayHpTarget = hpMax;
		shieldHp = displayShield = displayShieldTarget = shieldHpMax;
		action = 0f;
	}
	
	/// <summary>
	/// Clamps hp and shield to the range 0 to max, raises speed to the minimum, and floors the
	/// other values at zero. Apart from hp, shieldHp and speed, no upper bound is applied.
	/// </summary>
	public void capStats() {	// restrain what-if stats in RANGE

		if (hp > hpMax) {
			hp = hpMax;
		}
		if (hp < 0) {
			hp = 0;
		}
		if (shieldHp > shieldHpMax) {
			shieldHp = shieldHpMax;
		}
		if (shieldHp < 0) {
			shieldHp = 0;
		}
		if (ultiCooldown < 0) {
			ultiCooldown = 0;
		}
		if (speed < CombatUtil.MIN_SHIP_SPEED) {
			speed = CombatUtil.MIN_SHIP_SPEED;
		}
		if (action < 0) {
			action = 0;		
		}
		if (evasion < 0) {						// restrain from going into invalid state
			evasion = 0;
		}
		if (accuracy < 0) {						// restrain from going into invalid state
			accuracy = 0;
		}
		if (power < 0) {						// restrain from going into invalid state
			power = 0;
		}
		if (shieldRegen < 0) {					// restrain from going into invalid state
			shieldRegen = 0;
		}
		if (critical < 0) {						
			critical = 0;
		}
		if(multiplierHealHp < 0) {
			multiplierHealHp = 0;
		}
		if(multiplierHealHpShield < 0) {
			multiplierHealHpShield = 0;
		}
		if(multiplierUltiCooldown < 0) {
			multiplierUltiCooldown = 0;
		}
		if(multiplierUltiDelay < 0) {
			multiplierUltiDelay = 0;
		}
	}

	public void setState(string charState) {
		this.charState = charState;
	}
	
	/// <summary>
	/// Takes dmg straight from hp, with no deduction from shieldHp. A negative dmg heals but is
	/// capped at hpMax.
	/// </summary>
	public void receiveDamage(int dmg) {	// because shield related effects are online
		hp -= dmg;
		if (hp > hpMax) {
			hp = hpMax;
		}
		if (hp <= 0) {
			hp = 0;
		}
	}
	
	/// <summary>
	/// Called once per turn. Equip cooldown turns drop by one toward zero, trigger cooldowns tick
	/// through updateEffectCooldown, and then durations of start-turn effects tick.
	/// </summary>
	public void UpdateCooldown() { // int
		if(shipEquips != null) {
			for (int i = 0; i < shipEquips.Count; i++) {
				ShipEquip se = shipEquips[i];
				if(se != null) {
					if(se.turnsRequiredForCooldown > 0) {
						se.turnsRequiredForCooldown--;
					}
				}
			}
		}

		updateEffectCooldown ();

		// Walks backwards so that RemoveAt does not shift an unvisited effect into the current
		// index. Permanent effects are skipped, and only effectStartTurn durations are counted
		// down here.
		for (int i = effectStartTurn.Count - 1; i >= 0; i--)
		{
			CombatEffect c = effectStartTurn[i];

			if (!c.effect.isPermanent)
			{
				c.effectDuration--;
				if (c.effectDuration <= 0)
				{
					if(c.skill != null)
					{
						Utils.DebugLog (" Effect expired: " + c.skill.name);
					}
					else
					{
						Utils.DebugLogWarning(" Effect expired: skill name null");
					}
				}

				if (c.effectDuration <= 0)
				{
					effectStartTurn.RemoveAt(i);
				}
				
			}

		}

		if(ultiCooldown > 0) {
			ultiCooldown--;
		}
		// Publishes the turn count, even when it was already 0, so that other code reading
		// CombatSkill.session sees the current value.
		CombatSkill.session["ShipUltiCooldown"] = ultiCooldown;
	}

	/// <summary>
	/// The seconds-based counterpart to UpdateCooldown. ulti1 must be assigned before this runs,
	/// and effectStats is not touched.
	/// </summary>
	public void UpdateSkillCooldownTime(float elapsedTime) {

		// ship specials
		if (ulti1.currentCooldownTime > 0f) {
			ulti1.currentCooldownTime -= elapsedTime;

			if (ulti1.currentCooldownTime < 0f) {
				ulti1.currentCooldownTime = 0f;
			}
		}

		for(int i = 0; i < effectStartTurn.Count; i++) {
			ReduceSkillCooldown(effectStartTurn[i], elapsedTime);
		}
		
		for(int i = 0; i < effectStartAttack.Count; i++) {
			ReduceSkillCooldown(effectStartAttack[i], elapsedTime);
		}
		
		for(int i = 0; i < effectEndAttack.Count; i++) {
			ReduceSkillCooldown(effectEndAttack[i], elapsedTime);
		}
		
		for(int i = 0; i < effectOnAttackHit.Count; i++) {
			ReduceSkillCooldown(effectOnAttackHit[i], elapsedTime);
		}
		
		for(int i = 0; i < effectStartDefend.Count; i++) {
			ReduceSkillCooldown(effectStartDefend[i], elapsedTime);
		}
		
		for(int i = 0; i < effectEndDefend.Count; i++) {
			ReduceSkillCooldown(effectEndDefend[i], elapsedTime);
		}
		
		for(int i = 0; i < effectOnDefendHit.Count; i++) {
			ReduceSkillCooldown(effectOnDefendHit[i], elapsedTime);
		}
	}

	/// <summary>
	/// Stops at zero. For example, 1.5 seconds left with 2 elapsed gives 0, not -0.5.
	/// </summary>
	private void ReduceSkillCooldown(CombatEffect ce, float elapsedTime) {
		if (ce.effectCooldownInSeconds > 0f) {
			ce.effectCooldownInSeconds -= elapsedTime;

			if (ce.effectCooldownInSeconds < 0f) {
				ce.effectCooldownInSeconds = 0f;
			}
		}
	}

	public bool isTeam() {
		return (charType == "player");
	}
	
	/// <summary>
	/// Turns every effect on every skill of the item into a fresh CombatEffect with both cooldowns
	/// cleared, then routes it by trigger. Stat effects count only if this runs before Init.
	/// </summary>
	public void AddEffects(PlayerInventory p) {
		int skillCount = p.skills.Count;
		
		for(int j = 0;j< skillCount; j++) {
			PlayerInventorySkill el = p.skills[j];
			if(el.effects != null) {
				for(int k = 0; k< el.effects.Count; k++){
					CombatEffect ce = new CombatEffect();
					ce.init(el.effects[k]);
					ce.item = p.item;
					ce.skill = el.skill;
					ce.effectCooldown = 0; // skills should initially be usable
					ce.effectCooldownInSeconds = 0f;
					setEffect(ce);
				}
			}
		}
	}
	
	public void AddEffectStats(CombatEffect se) {
		effectStats.Add(se);
	}
	
	private void setEffect(CombatEffect se) {
		switch((SkillEffect.Trigger)se.effect.triggerAt) {
		case SkillEffect.Trigger.Stats: // passive - stats
			// Stat effects aimed at this ship stay local. Any other target is wrapped with this
			// ship as source and queued on CombatState.additionalStatEffectList, and it is dropped
			// if that list is null.
			if(se.effect.target == (int)SkillEffect.Target.Default || se.effect.target == (int)SkillEffect.Target.Self) {
				effectStats.Add(se);				
			} else {
				CombatEffectSource ces = new CombatEffectSource();
				ces.combatEffect = se;
				ces.shipSource = this;
				if(CombatState.additionalStatEffectList != null)
				{
					CombatState.additionalStatEffectList.Add(ces);				
				}
			}
			break;
		// Triggers not matched by any case are ignored, so the effect is stored nowhere.
		case SkillEffect.Trigger.StartTurn: // start turn
			effectStartTurn.Add(se);
			break;
		case SkillEffect.Trigger.StartAttack: // start attack
			effectStartAttack.Add(se);
			break;
		case SkillEffect.Trigger.EndAttack: // end attack
			effectEndAttack.Add(se);
			break;	
		case SkillEffect.Trigger.AttackOnHit: // on attack hit
			effectOnAttackHit.Add(se);
			break;
		case SkillEffect.Trigger.StartDefend: // start defend
			effectStartDefend.Add(se);
			break;
		case SkillEffect.Trigger.EndDefend: // end defend
			effectEndDefend.Add(se);
			break;		
		case SkillEffect.Trigger.DefendOnHit: // on defend hit
			effectOnDefendHit.Add(se);
			break;	
		}			
	}
	
	/// <summary>
	/// Ticks turn-based cooldowns on every trigger list except effectStats, stopping at zero.
	/// </summary>
	private void updateEffectCooldown() {
		for(int i = 0; i < effectStartTurn.Count; i++) {
			CombatEffect ce = effectStartTurn[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			}
		}
		
		for(int i = 0; i < effectStartAttack.Count; i++) {
			CombatEffect ce = effectStartAttack[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			} 
		}
		
		for(int i = 0; i < effectEndAttack.Count; i++) {
			CombatEffect ce = effectEndAttack[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			} 
		}
		
		for(int i = 0; i < effectOnAttackHit.Count; i++) {
			CombatEffect ce = effectOnAttackHit[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			}
		}
		
		for(int i = 0; i < effectStartDefend.Count; i++) {
			CombatEffect ce = effectStartDefend[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			}
		}
		
		for(int i = 0; i < effectEndDefend.Count; i++) {
			CombatEffect ce = effectEndDefend[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			}
		}
		
		for(int i = 0; i < effectOnDefendHit.Count; i++) {
			CombatEffect ce = effectOnDefendHit[i];
			if(ce.effectCooldown > 0) {
				ce.effectCooldown--;
			}
		}
	}
	
	/// <summary>
	/// Reads or writes a public field by its exact, case-sensitive name through reflection. For
	/// example, this["hp"] returns the boxed float. Unknown names read as boxed int 0 and writes to
	/// them are ignored, and properties such as Icon count as unknown. A value of the wrong type
	/// makes SetValue throw.
	/// </summary>
	public object this[string propertyName]{
		get{
			System.Reflection.FieldInfo valueField = this.GetType().GetField(propertyName);
			if(valueField != null){
				return valueField.GetValue(this);
			} else {
				return 0;
			}
		}
		set
		{
			System.Reflection.FieldInfo valueField = this.GetType().GetField(propertyName);
			if(valueField != null){
				valueField.SetValue(this, value);
			}
		}
	}

	public bool IsShipActionReady() {
		if (action >= currentMaxAction) {
			return true;
		}
		else {
			return false;
		}
	}

	/// <summary>
	/// Clamped to the range 0 to 1, so overhealing above hpMax still reads as full.
	/// </summary>
	public float GetShipHpPercent() {
		float percent = hp / hpMax;
		if (percent > 1f)
			percent = 1f;
		if (percent < 0f)
			percent = 0f;

		return percent;
	}

	/// <summary>
	/// Not clamped, so it exceeds 1 when action has passed currentMaxAction.
	/// </summary>
	public float GetShipActionPercent() {
		return action / currentMaxAction;
	}

	/// <summary>
	/// Changes only the threshold and the slider's maximum. action keeps its value, and the bar
	/// color changes only when one is given.
	/// </summary>
	public void SetCurrentMaxAction(float amount, Nullable<Color32> barColor = null) {
		currentMaxAction = amount;

		if (actionBar != null) {
			actionBar.maxValue = currentMaxAction;

			// set the bar color if requested
			if (barColor != null) {
				Image actionBarImage = actionBar.fillRect.GetComponent<Image>();
				if (actionBarImage != null) {
					actionBarImage.color = barColor.Value;
				}
			}
		}
	}

	public float GetShipActionDelay() {
		// Scales the full delay for this speed by the fraction still missing. For example, a
		// 4-second full delay at 75% charge leaves 4 × 0.25 = 1 second. The result goes negative
		// once action exceeds the max.
		return CombatUtil.CalculateActionDelay(speed, currentMaxAction) * (1f - GetShipActionPercent ());
	}

	public void AddShipAction(float value, bool isUpdateActionBar = true) { // DO NOT PUT SFX: TO AVOID MULTIPLE HITS WHEN SKILL HITS MULTIPLE TIMES FOR THE SAME EFFECT CALL
		action += value;
		// The countdown is refreshed even when the bar update is skipped.
		if ( isUpdateActionBar && actionBar != null ) {
			actionBar.value = action;
		}
		
		UpdateActionCountdown();
	}

	public void ResetAction(bool isUpdateActionBar = true) {
		action = 0f;

		// do not reset currentMaxAction
		
		if ( isUpdateActionBar && actionBar != null ) {
			actionBar.value = action;
		}
		
		// Clears the countdown text and queued-action icon, so the panel shows nothing queued.
		if ( shipStatusScript != null && shipStatusScript.CountdownLabel != null ) { 
			shipStatusScript.CountdownLabel.text = String.Empty;	
			shipStatusScript.ActionIcon.texture = null;
			shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.None);
		}
	}

	public void UpdateActionCountdown() {

		// Finds the status script lazily in the panel's children and caches it. Unity's null check
		// also treats destroyed objects as missing, and the method returns quietly when either
		// object is absent.
		if (!shipStatusScript) {
			if(!statusPanel) {
				return;
			}      
			shipStatusScript = statusPanel.GetComponentInChildren<CombatShipStatusUnityUIScript>();
			if (!shipStatusScript) {
				return;
			}
		}

		if ( shipStatusScript.CountdownLabel != null ) {
			timeUntilNextAction = GetShipActionDelay();

			if (float.IsNaN (timeUntilNextAction)) {
				timeUntilNextAction = 0;
			}

			// Negative delays show as zero, and the label uses two decimals, for example "1.25s".
			float actionDelay = (timeUntilNextAction < 0) ? 0f : timeUntilNextAction;

			// fix the +/- issue where negative action delays would result to negative numbers in countdown label. The actionDelay reached 0.00 (somehow) 
			// but a residual negative number (very small) is still applied making the action delay negative but very small

			shipStatusScript.CountdownLabel.text = actionDelay.ToString("F2") + "s";
		}
	}

	public void ShowBeingTargetedUI(bool flg = true) {
		
	}

	/// <summary>
	/// Only positive amounts are scaled by multiplierHealHpShield, so 100 at 1.5 adds 150, while
	/// negative amounts are applied raw. Passing false for the cap lets shieldHp rise above
	/// shieldHpMax.
	/// </summary>
	public void HealShield(float amount, bool isCapAtMaxShield = true) {

		if (amount > 0) {
			shieldHp += amount * multiplierHealHpShield;

			Utils.DebugLog ("[HealShield]: Shield recover amount = " + amount + " * " + multiplierHealHpShield);
		}
		else {
			shieldHp += amount;
		}

		if (shieldHp < 0) {
			shieldHp = 0f;
		}

		if (shieldHp > shieldHpMax) {
			if ( isCapAtMaxShield ) {
				shieldHp = shieldHpMax;
			}
		}
	}

	/// <summary>
	/// The regen goes through HealShield, so it is multiplied and capped. The evasion bonus lasts
	/// until ResetTempEffects.
	/// </summary>
	public void PerformDefendAction()
	{
		HealShield(shieldRegen);
		defendEvasionBonus = 0.2f;
	}
	
	/// <summary>
	/// Leaves multiplierUltiCooldown and multiplierUltiDelay alone, since those come from stats at
	/// Init.
	/// </summary>
	public void ResetTempEffects() {			// passive attrib changes
		multiplierHealHp = 1f;
		multiplierHealHpShield = 1f;
		defendEvasionBonus = 0.0f;
	}

	public void ResetWeaponDamageDealtCounter() {
		totalWeaponDamageAll = 0f;
		totalWeaponDamageDealtPhysical = 0f;
		totalWeaponDamageDealtEnergy = 0f;
		totalWeaponDamageDealtExplosive = 0f;
	}
	
	/// <summary>
	/// With the default argument this hides the effect, and a missing effect object is ignored.
	/// </summary>
	public void ShowChargingEffect(bool flg = false) {
		if ( chargingEffect != null ) {
			chargingEffect.SetActive(flg);
		}
	}

	public void ShowCrewDialogue(bool flg = true) {
		if ( shipStatusScript != null && shipStatusScript.CrewDialogue != null ) {
			shipStatusScript.CrewDialogue.gameObject.SetActive(flg);
		}
	}

	/// <summary>
	/// Shakes the ship object's local rotation by shakeAmt using iTween, for the given duration in
	/// seconds.
	/// </summary>
	public void ShakeShip(Vector3 shakeAmt, float duration = 0.5f) {
		iTween.ShakeRotation(this.go, iTween.Hash( "amount", shakeAmt, "islocal", true, "time", duration));
	}
}
