using System.Collections.Generic;
using UnityEngine;
using Svelto.Tasks;

/// <summary>
/// Skill effects in battle. multiplier (for the whole action) and multiplierWeapon (for one weapon)
/// are read by the damage maths as the sum of both entries: multiplying keys are neutral at 1 + 0,
/// adding keys at 0 + 0. session holds the facts of the current action that effects may require.
/// PerformSkill fires triggered effects; ProcessAdditionalStatSkillEffects hands passive effects
/// aimed at other ships to those ships before their stats are computed.
/// </summary>
public static class CombatSkill
{
	public static Dictionary<string, float> multiplier;
	public static Dictionary<string, float> multiplierWeapon;
	public static Dictionary<string, float> session;

	static readonly string[] MultiplyingKeys = { "DamageShield", "DamageAll", "DamagePhysical", "DamageEnergy",
		"DamageExplosive", "DamageHp", "ArmorMultiply", "ResistMultiply", "DamageNoShield",
		"RangePenaltyAll", "RangePenaltyPhysical", "RangePenaltyEnergy", "RangePenaltyExplosive" };
	static readonly string[] AddingKeys = { "DamageThroughShield", "ArmorAdd", "ResistAdd", "Accuracy" };
	static readonly string[] SessionKeys = { "WeaponsFired", "TotalPhysicalWeaponsFired", "TotalEnergyWeaponsFired",
		"TotalExplosiveWeaponsFired", "TotalGlancing", "TotalCritical", "TotalDamage", "HasShield", "HasGlancing",
		"HasCritical", "WeaponPhysical", "WeaponEnergy", "WeaponExplosive", "AttackerHpPercent", "DefenderHpPercent",
		"ShipUltiCooldown" };

	// Damage of a glancing blow and of a critical hit, before skills change them.
	const float GLANCING_DAMAGE = 0.5f;
	const float CRITICAL_DAMAGE = 1.5f;

	static CombatSkill()
	{
		resetMultiplier();
		resetMultiplierWeapon();
		resetSession();
	}

	public static void resetMultiplier()
	{
		multiplier = NeutralTable(1f, GLANCING_DAMAGE, CRITICAL_DAMAGE);
	}

	public static void resetMultiplierWeapon()
	{
		multiplierWeapon = NeutralTable(0f, 0f, 0f);
	}

	public static void resetSession()
	{
		session = new Dictionary<string, float>();
		foreach (string key in SessionKeys) session[key] = 0f;
	}

	static Dictionary<string, float> NeutralTable(float multiplying, float glancing, float critical)
	{
		Dictionary<string, float> table = new Dictionary<string, float>();
		foreach (string key in MultiplyingKeys) table[key] = multiplying;
		foreach (string key in AddingKeys) table[key] = 0f;
		table["GlancingDamage"] = glancing;
		table["CriticalDamage"] = critical;
		return table;
	}

	/// <summary>
	/// Fires every effect of the list that is off cooldown, meets its requirement and wins its
	/// chance roll. A modifier of a multiplier key changes multiplierWeapon during a weapon hit and
	/// multiplier otherwise; any other effect acts on the ships its target names (self, or allies /
	/// enemies by row, column, all, lowest or highest hull), with bar updates queued on seq.
	/// </summary>
	public static void PerformSkill(SerialTaskCollection seq, List<CombatEffect> effects, ShipCombat self, ShipCombat other,
		ShipCombat[] allies, ShipCombat[] enemies, object unused, bool isAttacker, bool isWeaponHit)
	{
		if (effects == null || self == null) return;

		for (int i = 0; i < effects.Count; i++) {
			CombatEffect ce = effects[i];
			if (ce == null || ce.effect == null || !CanTrigger(ce, self, isAttacker, isWeaponHit)) continue;

			SkillEffect e = ce.effect;
			ce.hasTriggered = true;
			ce.effectCooldown = e.cooldown;
			float value = Value(e, self);

			Dictionary<string, float> table = isWeaponHit ? multiplierWeapon : multiplier;
			bool isHealOrDamage = e.action == (int)SkillEffect.Action.Heal || e.action == (int)SkillEffect.Action.Damage;
			if (!isHealOrDamage && e.actionTarget != null && table.ContainsKey(e.actionTarget)) {
				table[e.actionTarget] += value;
				continue;
			}

			foreach (ShipCombat t in Targets(e.target, self, other, allies, enemies, true)) {
				Apply(seq, e, value, t);
			}
		}
	}

	/// <summary>
	/// Called before the ships' stats are computed: each passive effect aimed beyond its own ship
	/// joins the stat effects of every ship its target names, seen from the ship that carries it.
	/// </summary>
	public static void ProcessAdditionalStatSkillEffects()
	{
		List<CombatEffectSource> list = CombatState.additionalStatEffectList;
		if (list == null) return;

		foreach (CombatEffectSource ces in list) {
			ShipCombat source = ces.shipSource;
			if (source == null || ces.combatEffect == null || ces.combatEffect.effect == null) continue;

			ShipCombat[] allies = source.isTeam() ? CombatState.leftChars : CombatState.rightChars;
			ShipCombat[] enemies = source.isTeam() ? CombatState.rightChars : CombatState.leftChars;
			foreach (ShipCombat t in Targets(ces.combatEffect.effect.target, source, null, allies, enemies, false)) {
				t.AddEffectStats(ces.combatEffect);
			}
		}
	}

	static bool CanTrigger(CombatEffect ce, ShipCombat self, bool isAttacker, bool isWeaponHit)
	{
		SkillEffect e = ce.effect;
		if (ce.effectCooldown > 0) return false;

		// A weapon's own effects come in one list whatever their trigger, so a hit picks its own.
		if (isWeaponHit) {
			switch ((SkillEffect.Trigger)e.triggerAt) {
				case SkillEffect.Trigger.AttackOnHit: if (!isAttacker) return false; break;
				case SkillEffect.Trigger.DefendOnHit: if (isAttacker) return false; break;
				case SkillEffect.Trigger.OnCritical: if (session["HasCritical"] != 1f) return false; break;
				case SkillEffect.Trigger.OnGlancing: if (session["HasGlancing"] != 1f) return false; break;
				default: return false;
			}
		}

		if (e.requireOp != (int)SkillEffect.Operation.None) {
			float v = Read(e.requireOf, self);
			switch ((SkillEffect.Operation)e.requireOp) {
				case SkillEffect.Operation.Equals: if (v != e.requireValue) return false; break;
				case SkillEffect.Operation.More: if (v <= e.requireValue) return false; break;
				case SkillEffect.Operation.Less: if (v >= e.requireValue) return false; break;
				case SkillEffect.Operation.Not: if (v == e.requireValue) return false; break;
			}
		}

		// Chance is a fraction, or a percentage when above 1; 0 means always.
		float chance = e.chance > 1f ? e.chance / 100f : e.chance;
		return chance <= 0f || Random.Range(0f, 1f) <= chance;
	}

	// Base plus a flat value or a fraction of another value (as ShipCombat's stat effects do),
	// capped by valueMax (itself a fraction of valueMaxOf when that is given).
	static float Value(SkillEffect e, ShipCombat self)
	{
		float value = e.effectValueBase + (string.IsNullOrEmpty(e.valueOf) ? e.effectValue : e.effectValue * Read(e.valueOf, self));
		if (e.valueMax > 0f) {
			float max = string.IsNullOrEmpty(e.valueMaxOf) ? e.valueMax : e.valueMax * Read(e.valueMaxOf, self);
			if (value > max) value = max;
		}
		return value;
	}

	// A session value, else a number field of the ship (hp, shieldHpMax, power...).
	static float Read(string key, ShipCombat ship)
	{
		if (string.IsNullOrEmpty(key)) return 0f;
		float v;
		if (session.TryGetValue(key, out v)) return v;
		object o = ship[key];
		return o is float ? (float)o : o is int ? (int)o : 0f;
	}

	static void Apply(SerialTaskCollection seq, SkillEffect e, float value, ShipCombat t)
	{
		string key = e.actionTarget ?? string.Empty;
		Combat2 view = seq != null ? Combat2.current : null;

		if (e.action == (int)SkillEffect.Action.Heal && (key == "shieldHp" || key == "Shield")) {
			float before = t.shieldHp;
			t.HealShield(value);
			if (view != null) seq.Add(view.UpdateShieldBar(t, before - t.shieldHp));
		} else if (e.action == (int)SkillEffect.Action.Heal || e.action == (int)SkillEffect.Action.Damage) {
			float before = t.hp;
			int amount = e.action == (int)SkillEffect.Action.Heal ? -CombatUtil.toNearestInt(value * t.multiplierHealHp) : CombatUtil.toNearestInt(value);
			t.receiveDamage(amount);
			if (view != null) seq.Add(view.UpdateHPBar(t, before - t.hp));
		} else if (t[key] is float) {
			float v = (float)t[key] + value;
			bool floor;
			if (ShipCombat.needsFloor.TryGetValue(key, out floor) && floor) v = Mathf.Floor(v);
			t[key] = v;
			t.capStats();
			if (key == "action" && view != null && t.actionBar != null) seq.Add(view.UpdateActionBar(t));
		}
	}

	static List<ShipCombat> Targets(int target, ShipCombat self, ShipCombat other, ShipCombat[] allies, ShipCombat[] enemies, bool aliveOnly)
	{
		List<ShipCombat> result = new List<ShipCombat>();
		SkillEffect.Target kind = (SkillEffect.Target)target;
		if (kind == SkillEffect.Target.Default || kind == SkillEffect.Target.Self) {
			result.Add(self);
			return result;
		}

		bool isEnemy = kind == SkillEffect.Target.EnemyRow || kind == SkillEffect.Target.EnemyCol || kind == SkillEffect.Target.EnemyAll
			|| kind == SkillEffect.Target.EnemyHpLowest || kind == SkillEffect.Target.EnemyHpMost;
		ShipCombat[] side = isEnemy ? enemies : allies;
		// Rows and columns are those of the opponent in this action, else of the skill's own ship.
		ShipCombat at = isEnemy && other != null ? other : self;
		if (side == null) return result;

		ShipCombat pick = null;
		foreach (ShipCombat s in side) {
			if (s == null || (aliveOnly && s.hp <= 0)) continue;
			switch (kind) {
				case SkillEffect.Target.EnemyRow: case SkillEffect.Target.AllyRow: if (s.row == at.row) result.Add(s); break;
				case SkillEffect.Target.EnemyCol: case SkillEffect.Target.AllyCol: if (s.col == at.col) result.Add(s); break;
				case SkillEffect.Target.EnemyAll: case SkillEffect.Target.AllyAll: result.Add(s); break;
				case SkillEffect.Target.EnemyHpLowest: case SkillEffect.Target.AllyHpLowest: if (pick == null || s.hp < pick.hp) pick = s; break;
				case SkillEffect.Target.EnemyHpMost: case SkillEffect.Target.AllyHpMost: if (pick == null || s.hp > pick.hp) pick = s; break;
			}
		}
		if (pick != null) result.Add(pick);
		return result;
	}
}
