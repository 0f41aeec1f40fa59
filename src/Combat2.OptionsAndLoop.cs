/*
 * Runs the options toggles, pausing, the keep-awake screen timer and the per-frame action-gauge
 * loop of space combat. ProcessCombatLoop fills every living ship's action gauge each frame. When
 * any gauge passes its current maximum, TriggerNextShipAction takes the ship with the most action,
 * builds an ActionSeqData and branches on the ship's queued action type. A basic attack goes
 * through ComputeCombatResult, which rolls hits, applies damage and queues skills and playback
 * into phases of the sequence; the sequence is then run by TaskRunner. The loop stalls while a
 * player command, a cutscene, a firing delay or a queued special attack is pending.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using LocalizationPackage;

/// <summary>
/// Combat manager for space combat only.
/// </summary>
public partial class Combat2 : MonoBehaviour
{
	/// <summary>
	/// When autoplay is switched on while the game waits on the player's active ship, that ship is
	/// handed to ComputeAIAction at once, so the pending turn does not stay stuck. The choice is
	/// stored as 1 or 0 under "autoplay".
	/// </summary>
	public void ToggleAutoPlay()
	{
		// Every option toggle restarts the keep-awake timer, so pressing a button counts as
		// activity.
		ResetScreenSleepTimeoutCoroutine();
		
		isAutoPlayFlg = !isAutoPlayFlg;

		if (isAutoPlayFlg)
		{
			if (isAwaitingPlayerCommand && chars[char_active] != null)
			{
				ComputeAIAction(chars[char_active]);
			}

			toggleAutoPlayIcoOn.gameObject.SetActive(false);
			toggleAutoPlayIcoOff.gameObject.SetActive(true);

			PlayerPrefs.SetInt("autoplay", 1);
		}
		else
		{
			toggleAutoPlayIcoOn.gameObject.SetActive(true);
			toggleAutoPlayIcoOff.gameObject.SetActive(false);

			PlayerPrefs.SetInt("autoplay", 0);
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click");
	}

	public void ToggleCutsceneSettings()
	{
		ResetScreenSleepTimeoutCoroutine();
		
		// While isSkipCutsceneFlg is set, ComputeCombatResult plays the quick round playback
		// unless that attack ended the combat.
		isSkipCutsceneFlg = !isSkipCutsceneFlg;

		if (isSkipCutsceneFlg)
		{
			toggleCutsceneBtnLabel.text = LocalizationPackage.Language.Get("OPTION_CUTSCENE_REDUCED", "General");

			PlayerPrefs.SetInt("cutscene_settings", 1);
		}
		else
		{
			toggleCutsceneBtnLabel.text = LocalizationPackage.Language.Get("OPTION_CUTSCENE_FULL", "General");

			PlayerPrefs.SetInt("cutscene_settings", 0);
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click");
	}

	// Action timer display settings
	public void ToggleActionTimerSettings()
	{
		ResetScreenSleepTimeoutCoroutine();
		
		isShowingActionTimer = !isShowingActionTimer;

		// The display is updated from the new value before the label and stored setting are
		// changed to match it.
		ShowActionTimerDisplay(isShowingActionTimer);

		if (isShowingActionTimer)
		{
			toggleActionTimerDisplayBtnLabel.text = LocalizationPackage.Language.Get("OPTION_ACTION_TIMER_SHOW", "General");

			PlayerPrefs.SetInt("action_timer_settings", 1);
		}
		else
		{
			toggleActionTimerDisplayBtnLabel.text = LocalizationPackage.Language.Get("OPTION_ACTION_TIMER_HIDE", "General");

			PlayerPrefs.SetInt("action_timer_settings", 0);
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click");
	}

	public void PauseCombat()
	{
		// With timeScale at 0, Time.deltaTime is 0, so the gauge loop, firingDelay and
		// UpdateFiringDelayCoroutine all freeze. The keep-awake timer reads real time and keeps
		// counting.
		Time.timeScale = 0f;
	}

	public void ResumeCombat()
	{
		// Restores CombatState.combatSpeed rather than 1, so the chosen combat speed survives a
		// pause.
		Time.timeScale = CombatState.combatSpeed;
	}

	public void ConfirmExitCombat()
	{
		ResetScreenSleepTimeoutCoroutine();

		// Once combat has ended, no escape dialog is offered.
		if (IsCombatEnded()) { return; }

		PauseCombat();

		AudioManager.current.play_sfx("UI/sfx_ui_menu_select");

		// Confirm leaves through BackToMainMenu; the other answer calls ResumeCombat, which undoes
		// the pause made just above.
		MessageControllerNew.ShowMessage(
			LocalizationPackage.Language.Get("ESCAPE_COMBAT", "General"),
			MessageControllerNew.Type.Confirm,
			BackToMainMenu,
			ResumeCombat
		);
	}

	/// <summary>
	/// Counts real time, so the 120-second window runs even while combat is paused. If no reset
	/// arrives in that window, the screen goes back to the system sleep setting.
	/// </summary>
	private IEnumerator ScreenSleepTimeoutCoroutine()
	{
		float elapsedTime = 0f;
		float previousTime = Time.realtimeSinceStartup;
		float requiredTime = 120f;

		while (elapsedTime < requiredTime)
		{
			elapsedTime += Time.realtimeSinceStartup - previousTime;
			previousTime = Time.realtimeSinceStartup;

			yield return null;
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	public void ResetScreenSleepTimeoutCoroutine()
	{
		// StopCoroutine with a string only stops coroutines started by name, which is why
		// StartCoroutine also uses the string form here.
		StopCoroutine("ScreenSleepTimeoutCoroutine");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		StartCoroutine("ScreenSleepTimeoutCoroutine");
	}

	/// <summary>
	/// Returns the damage dealt to shield and hull combined. A hull hit is applied to t right away.
	/// </summary>
	private float ProcessShipDamage(float rawDmg, int dmgType, ShipCombat c, ShipCombat t)
	{
		float dmg = 0;
		int totalDmg = 0;

		int prevShieldHp = (int)t.shieldHp;
		int shieldDmg = 0;

		if (t.shieldHp > 0)
		{
			// CalculateDmgAfterShield lowers t.shieldHp itself, and its result is used as the
			// damage left for the hull. Shield damage is measured as the drop in whole points.
			// Example: with the shield at 30 and at 0 after the call, 30 counts as shield damage.
			dmg = CombatUtil.CalculateDmgAfterShield(rawDmg, dmgType, t);

			shieldDmg = (prevShieldHp - (int)t.shieldHp);

			totalDmg += shieldDmg;
		}
		else
		{
			dmg = rawDmg;
		}

		// Zero leftover skips the hull step; the remainder goes through CalculateDmg, is rounded
		// and is applied.
		if (dmg != 0)
		{
			dmg = CombatUtil.CalculateDmg(dmg, dmgType, c, t);
			dmg = CombatUtil.toNearestInt(dmg);

			t.receiveDamage((int)dmg);

			totalDmg += (int)dmg;
		}

		return totalDmg;
	}

	/// <summary>
	/// Main process to run combat loop.
	/// </summary>
	private void ProcessCombatLoop()
	{
		// Pre-combat delay logic
		if (combatStartDelay > 0)
		{
			// The start delay counts down in scaled time, so pausing also holds it.
			combatStartDelay -= Time.deltaTime;
			return;
		}

		if (hasEndCombatTriggered) { return; }

		if (IsCombatEnded())
		{
			// Force clear queuedAtkList first
			if (queuedAutoAtkList.Count == 0 && queuedSpecialAtkList.Count == 0)
			{
				// EndCombat waits until both attack queues are empty. Queued sequences remove
				// themselves on completion, so the last blows finish playing first.
				EndCombat();
			}

			return;
		}

		// If waiting for attack cutscene, then stop the loop first

		if (isAwaitingBasicAtkCutscene) { return; }

		// If waiting for player command, pass
		if (isAwaitingPlayerCommand) { return; } 

		// A queued special attack freezes every gauge until its sequence completes and
		// removeSpecialAtkSeq drops it.
		if (queuedSpecialAtkList.Count > 0) { return; }

		ShipCombat o = null;

		// Calculate how much ATB to add per frame
		var tmpCombatSpeedSlowdown = Time.deltaTime * 0.5f;

		bool isMaximumAction = false;

		// firingDelay is set to 1 after a basic attack that has no cutscene; gauges stay frozen
		// until UpdateFiringDelayCoroutine runs it down.
		if (firingDelay > 0) { return; }

		// Add ship

		for (int i = 0; i < totalCount; i++)
		{
			o = chars[i];
			if (o == null || o.hp <= 0 || o.deactivated) { continue; }

			// Gain per frame is speed × deltaTime × 0.5. Example: speed 10 at deltaTime 0.02 adds
			// 0.1.
			o.AddShipAction(o.speed * tmpCombatSpeedSlowdown);

			// One flag covers the whole frame. Passing is strictly greater than currentMaxAction.
			if (o.action > o.currentMaxAction)
			{
				isMaximumAction = true;
			}

			// Skill cooldowns advance by the same scaled time as the gauges.
			o.UpdateSkillCooldownTime(tmpCombatSpeedSlowdown);
		}

		// Toggle next turn 'Next Turn' indicator

		if (chars != null)
		{
			try
			{
				// Ships are ranked by timeUntilNextAction, soonest first. Any exception in this
				// block is caught, and the indicators keep their state for that frame.
				var allChars = chars.OrderBy(x => x.timeUntilNextAction).ToList();

				var hasMaximumAction = false;
				var hasNextTurn = false;

				for (int i = 0; i < allChars.Count; i++)
				{
					o = allChars[i];

					if (!IsValidTarget(o)) { continue; }

					if (o.shipStatusScript == null || o.shipStatusScript.NextTurnIndicator == null) { continue; }

					// Only one ship shows the indicator. If some ship passed its maximum this
					// frame, the first valid ship is the one acting now, so it is skipped and the
					// second gets the indicator. Example: order A, B, C with a full gauge gives A
					// off, B on, C off; without a full gauge it gives A on, B off, C off.
					if (hasNextTurn)
					{
						o.shipStatusScript.NextTurnIndicator.gameObject.SetActive(false);
					}
					else if (isMaximumAction && !hasMaximumAction)
					{
						hasMaximumAction = true;

						o.shipStatusScript.NextTurnIndicator.gameObject.SetActive(false);
					}
					else
					{
						o.shipStatusScript.NextTurnIndicator.gameObject.SetActive(true);

						hasNextTurn = true;
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		if (isMaximumAction)
		{
			// Only one ship acts per frame, even if several gauges passed their maximum.
			TriggerNextShipAction();
		}
	}

	/// <summary>
	/// Triggers the next ship action.
	/// </summary>
	private void TriggerNextShipAction()
	{
		ShipCombat c = GetHighestActionShip();
		if (c == null) { return; }

		// char_active is what ToggleAutoPlay uses to find the ship awaiting a command.
		char_active = c.charId;

		ActionSeqData seqData = new ActionSeqData();
		seqData.activeShip = c;

		// A ship coming off its cooldown gauge regenerates shield and clears temporary effects.
		// The shield bar is queued only if the value changed. The delta passed is previous minus
		// current, so it is negative for a heal: 40 to 55 gives -15.
		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.ActionCooldown)
		{
			float prevShieldHp = c.shieldHp;

			c.HealShield(c.shieldRegen);

			if (prevShieldHp != c.shieldHp)
			{
				seqData.GetSeqStartTurn().Add(UpdateShieldBar(c, prevShieldHp - c.shieldHp, string.Empty));
			}

			c.ResetTempEffects();
		}

		c.UpdateCooldown();
		c.ResetAction(true);

		c.ShowChargingEffect(false);

		// Any running camera tween is stopped before the snap, so it cannot drag the camera away
		// afterward.
		iTween.Stop(Camera.main.gameObject);

		Camera.main.transform.position = defaultCamPos;
		Camera.main.transform.rotation = defaultCamRotation;

		// Multipliers and session values are reset here, before ComputeCombatResult accumulates
		// counters such as WeaponsFired with += for this action.
		CombatSkill.resetMultiplier();
		CombatSkill.resetMultiplierWeapon();
		CombatSkill.resetSession();

		if (c.isWarpingIn)
		{
			// The warp-in flag is cleared on the ship's first action. Only team ships tween back
			// to their origin, after a 0.5 delay and over 0.2.
			c.isWarpingIn = false;

			if (c.isTeam())
			{
				Hashtable hashOut = new Hashtable();
				hashOut.Add("easeType", "easeOutQuart");
				hashOut.Add("position", c.originPosition);
				hashOut.Add("time", 0.2f);
				hashOut.Add("delay", 0.5f);

				iTween.Stop(c.go);
				iTween.MoveTo(c.go, hashOut);

				try
				{
					GameObject warpEffect = CombatUIUtil.current.GetFxObject("fx_WarpJumpOut_blue_linear", c.originPosition, c.originRotation, 3f);

					warpEffect.SetActive(true);

					AudioManager.current.play_sfx("sfx_warp");
				}
				catch (Exception e)
				{
					// A failure to spawn the warp effect is only logged; the action goes on.
					Debug.LogWarning("Unable to Instantiate warpEffect");
					if (e != null) { Debug.LogError(e.ToString()); }
				}
			}
		}

		CombatUtil.QueuedActionType actionType = (CombatUtil.QueuedActionType)c.currentQueuedActionType;

		switch (actionType)
		{
			case CombatUtil.QueuedActionType.BasicAtk:
				{
					// This must run while the type is still BasicAtk, since the cooldown depends
					// on it. It then sets the type to ActionCooldown, so the input step at the end
					// is skipped for this ship.
					TriggerShipActionCooldown(c);

					ComputeCombatResult(seqData);

					// If the basic attack left the loop waiting on a cutscene, turn-end handling
					// is hooked to the post-action phase. Otherwise a 1-second firingDelay starts
					// after the start-turn phase.
					if (isAwaitingBasicAtkCutscene)
					{
						seqData.GetSeqStartTurn().Add(DelayCoroutine(0.01f));
						seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
						seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
						seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
					}
					else
					{
						firingDelay = 1f;

						seqData.GetSeqStartTurn().Add(DelayCoroutine(0.1f));
						seqData.GetSeqStartTurn().onComplete += () => StartCoroutine(UpdateFiringDelayCoroutine());
					}

					// Removal on completion of the whole sequence is what lets ProcessCombatLoop
					// reach EndCombat.
					seqData.GetSeqAll().onComplete += () => removeAtkSeq(seqData);

					queuedAutoAtkList.Add(seqData);

					if (IsValidTarget(c.target))
					{
						c.lastBasicAttackTarget = c.target;
					}
					else
					{
						c.lastBasicAttackTarget = null;
					}
					break;
				}
			case CombatUtil.QueuedActionType.ShipSpecial:
				{
					// The special waits for running basic-attack sequences to end, then hides the
					// HP panel and marks the special cutscene as pending.
					seqData.GetSeqStartTurn().Add(WaitForAtkSeqToEndCoroutine());
					seqData.GetSeqStartTurn().onComplete += delegate
					{
						ShowHpPanel(false);
						isAwaitingSpecialAtkCutscene = true;
					};

					ProcessShipSpecial(seqData);

					seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
					seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
					seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;

					seqData.GetSeqAll().onComplete += () => removeSpecialAtkSeq(seqData);

					// Ultimate cooldown in action units is baseCooldownTime ×
					// multiplierUltiCooldown × SECOND_TO_ACTION, scaled by speed through
					// CalculateActionDelay.
					c.ulti1.currentCooldownTime = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCooldownTime * c.multiplierUltiCooldown * CombatUtil.SECOND_TO_ACTION);

					queuedSpecialAtkList.Add(seqData);

					// Called after ProcessShipSpecial, so that method still sees the ShipSpecial
					// type.
					TriggerShipActionCooldown(c);

					if (IsValidTarget(c.target))
					{
						c.lastSpecialTarget = c.target;
					}
					else
					{
						c.lastSpecialTarget = null;
					}

					if (c.isTeam())
					{
						// Stays true only until the reset below, after the sequence has been
						// handed to TaskRunner.
						CombatState.isEndSpecial = true;
					}
					break;
				}
			case CombatUtil.QueuedActionType.None:
			case CombatUtil.QueuedActionType.ActionCooldown:
			// A defend waits out the cooldown gauge QueueNextShipAction gives it; then the ship takes commands again.
			case CombatUtil.QueuedActionType.Defend:
				{
					// Start-of-turn effects run with the ship's own side first and the opposing
					// side second. Resetting to None afterward lets the input step below give this
					// ship a new command.
					int tmpEffectsTurnCount = c.effectStartTurn.Count;

					if (tmpEffectsTurnCount > 0) // has skills
					{
						CombatSkill.PerformSkill(
							seqData.GetSeqStartTurn(),
							c.effectStartTurn,
							c,
							null,
							c.isTeam() ? leftChars : rightChars,
							c.isTeam() ? rightChars : leftChars,
							null,
							true,
							false
						);
					}

					DisplayPlayerActionUI();

					c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.None;
					break;
				}
		}

		// A target that is no longer valid is dropped, so the next command does not reuse it.
		if (c.target != null && !IsValidTarget(c.target))
		{
			c.target = null;
		}

		// Only sequences with at least one registered task are run.
		if (seqData.GetSeqAll() != null && seqData.GetSeqAll().registeredTasks > 0)
		{
			TaskRunner.Instance.RunManaged(seqData.GetSeqAll());
		}

		// Check for dead units

		CheckForDeadShips();

		if (IsCombatEnded())
		{
			// After the last kill, the action UI is hidden and no command is requested.
			ShowActionUI(false);

			return;
		}

		CombatState.isEndSpecial = false;

		// Enable user input

		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.None)
		{
			// A team ship without autoplay waits for the player. isAwaitingPlayerCommand blocks
			// the loop, and basic attack is preselected. Enemy ships and autoplay go to the AI.
			if (c.isTeam() && !isAutoPlayFlg)
			{
				isAwaitingPlayerCommand = true;

				UpdateSkillIcons(c);

				targetIndicator.transform.position = c.originPosition;
				targetIndicator.SetActive(true);

				ToggleShipAction((int)CombatUtil.QueuedActionType.BasicAtk);
			}
			else
			{
				ComputeAIAction(c);
			}
		}
	}

	private IEnumerator UpdateFiringDelayCoroutine()
	{
		while (firingDelay > 0)
		{
			// Uses scaled time, so pausing freezes the delay; it ends clamped at 0.
			firingDelay -= Time.deltaTime;

			yield return null;
		}

		firingDelay = 0;
	}

	/// <summary>
	/// A basic attack's cooldown size depends on how many weapons fired. Specials and every other
	/// type use ACTION_COOLDOWN_MAX_ACTION. The ship is then always set to ActionCooldown with a
	/// red gauge.
	/// </summary>
	private void TriggerShipActionCooldown(ShipCombat c)
	{
		if (c == null) { return; }

		switch (c.currentQueuedActionType)
		{
			case ((int)CombatUtil.QueuedActionType.BasicAtk):
				{
					int numWeaponsFired = NumOfWeaponsFired(c);
					float newMaxAction = CombatUtil.CalculateBasicAtkCooldown(numWeaponsFired);

					c.SetCurrentMaxAction(newMaxAction, ActionBarRed);

					break;
				}
			case ((int)CombatUtil.QueuedActionType.ShipSpecial):
			default:
				{
					c.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);

					break;
				}
		}

		c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ActionCooldown;

		if (c.actionBar != null)
		{
			Image img = c.actionBar.fillRect.GetComponent<Image>();
			if (img != null)
			{
				img.color = ActionBarRed;
			}
		}
	}

	/// <summary>
	/// Compute combat result; delays are accumulated in this process
	/// </summary>
	private void ComputeCombatResult(ActionSeqData seqData)
	{
		// With no valid target, no ship equipment or an empty equipment list, the method returns
		// before queueing anything.
		if (seqData == null) { return; }

		ShipCombat c = seqData.activeShip;
		if (c == null) { return; }

		/*
		 * Check for defence target
		 */

		ShipCombat t = null;

		if (c.target != null && IsValidTarget(c.target))
		{
			t = c.target;
		}
		else
		{
			t = GetSingleTarget(c);
		}

		if (t == null) { return; }

		/*
		 * Get ship's weaponry
		 */

		if (c.shipEquips == null) { return; }

		List<ShipEquip> tmpEquip = c.shipEquips;
		int equipCount = tmpEquip.Count;

		if (tmpEquip.Count == 0) { return; }

		/*
		 * session vars
		 */

		if (t.shieldHp > 0)
		{
			// These session values describe the state before the attack, for the start skills
			// below.
			CombatSkill.session["HasShield"] = 1f;
		}
		else
		{
			CombatSkill.session["HasShield"] = 0f;
		}

		CombatSkill.session["AttackerHpPercent"] = c.GetShipHpPercent();
		CombatSkill.session["DefenderHpPercent"] = t.GetShipHpPercent();

		// Damage counters are cleared here and again at the end, so during skill evaluation they
		// hold only this attack.
		c.ResetWeaponDamageDealtCounter();
		t.ResetWeaponDamageDealtCounter();

		/*
		 * Generate weapon info, this is a "prepare" phase, not computing sequence data yet
		 */

		// combat result -> weapons

		CombatSingleRound data = new CombatSingleRound();
		data.c = c;
		data.t = t;

		data.weapList = new List<CombatResultWeapon>();

		for (int x = 0; x < equipCount; x++)
		{
			ShipEquip e = tmpEquip[x];

			if (e == null || e.weapon == null) { continue; }

			// Only weapons selected for activation fire; each one adds to the shot count and to
			// its damage-type total.
			if (!e.isSelectedForActivation) { continue; }

			Weapon w = e.weapon;

			CombatSkill.session["WeaponsFired"] += 1f;

			if (w.damageType == (int)Weapon.DamageType.Physical)
			{
				CombatSkill.session["TotalPhysicalWeaponsFired"] += 1f;
			}
			else if (w.damageType == (int)Weapon.DamageType.Energy)
			{
				CombatSkill.session["TotalEnergyWeaponsFired"] += 1f;
			}
			else if (w.damageType == (int)Weapon.DamageType.Explosive)
			{
				CombatSkill.session["TotalExplosiveWeaponsFired"] += 1f;
			}

			CombatResultWeapon r = new CombatResultWeapon();
			r.equip = e;
			r.weap = w;

			data.weapList.Add(r);
		}

		/*
		 * Start-of-attack skills
		 */

		seqData.GetSeqStartAttack().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f));

		int tmpEffectsAttkCount = c.effectStartAttack.Count;

		if (tmpEffectsAttkCount > 0) // has skills
		{
			CombatSkill.PerformSkill(
				seqData.GetSeqStartAttack(),
				c.effectStartAttack,
				c,
				t,
				c.isTeam() ? leftChars : rightChars,
				c.isTeam() ? rightChars : leftChars,
				null,
				true,
				false
			);
		}

		// Start-of-defend skills

		int tmpEffectsDefenseCount = t.effectStartDefend.Count;

		if (tmpEffectsDefenseCount > 0) // has skills
		{
			CombatSkill.PerformSkill(
				seqData.GetSeqStartDefend(),
				t.effectStartDefend,
				t,
				c,
				t.isTeam() ? leftChars : rightChars,
				t.isTeam() ? rightChars : leftChars,
				null,
				false,
				false
			);
		}

		for (int i = 0; i < data.weapList.Count; i++)
		{
			CombatResultWeapon weaponResult = data.weapList[i];
			if (weaponResult == null) { continue; }

			Weapon w = weaponResult.weap;
			if (w == null) { continue; }

			bool isGlancingBlow = false;
			bool isCritical = false;

			// Rolls happen after the start skills above and add
			// CombatSkill.multiplier["Accuracy"]. A roll above accuracy is a glancing blow. A hit
			// can be critical only when the shield is exactly 0, on a second roll at or below
			// c.critical. Example: at accuracy 0.85, a roll of 0.9 glances.
			float acy = CombatUtil.CalculateAccuracy(w.accuracy, c, t, w) + CombatSkill.multiplier["Accuracy"];
			float rng = UnityEngine.Random.Range(0f, 1f);

			if (rng > acy)
			{
				isGlancingBlow = true;
				CombatSkill.session["TotalGlancing"] += 1f;
			}
			else
			{
				if (t.shieldHp == 0)                // Critical is only applied if shields are depleted
				{
					rng = UnityEngine.Random.Range(0f, 1f);

					if (rng <= c.critical)
					{
						isCritical = true;
						CombatSkill.session["TotalCritical"] += 1f;
					}
				}
			}

			weaponResult.isGlancingBlow = isGlancingBlow;
			weaponResult.isCriticalHit = isCritical;
		}

		/*
		 * Compute basic attack per weapon-target
		 */

		int totalShipDmg = 0;
		int totalDmg = 0;

		int weapCount = 0;

		for (int x = 0; x < data.weapList.Count; x++)
		{
			CombatResultWeapon weaponResult = data.weapList[x];
			if (weaponResult == null) { continue; }

			ShipEquip e = weaponResult.equip;
			if (e == null || e.weapon == null) { continue; }

			Weapon w = weaponResult.weap;
			if (w == null) { continue; }

			// Per-weapon multipliers are cleared for each weapon, so one weapon's on-hit effects
			// do not carry into the next.
			CombatSkill.resetMultiplierWeapon();

			bool isGlancingBlow = weaponResult.isGlancingBlow;
			bool isCritical = weaponResult.isCriticalHit;

			// Apply inbuilt effects: Glancing Blow
			if (isGlancingBlow)
			{
				CombatSkill.session["HasGlancing"] = 1f;
			}
			else
			{
				CombatSkill.session["HasGlancing"] = 0f;
			}

			// Apply inbuilt effects: Critical Hit
			if (isCritical)
			{
				CombatSkill.session["HasCritical"] = 1f;
			}
			else
			{
				CombatSkill.session["HasCritical"] = 0f;
			}

			if (t.shieldHp > 0)
			{
				CombatSkill.session["HasShield"] = 1f;
			}
			else
			{
				CombatSkill.session["HasShield"] = 0f;
			}

			CombatSkill.session["WeaponPhysical"] = 0f;
			CombatSkill.session["WeaponEnergy"] = 0f;
			CombatSkill.session["WeaponExplosive"] = 0f;

			CombatSkill.session["AttackerHpPercent"] = c.GetShipHpPercent();
			CombatSkill.session["DefenderHpPercent"] = t.GetShipHpPercent();

			if (w.damageType == (int)Weapon.DamageType.Physical)
			{
				CombatSkill.session["WeaponPhysical"] = 1f;
			}
			else if (w.damageType == (int)Weapon.DamageType.Energy)
			{
				CombatSkill.session["WeaponEnergy"] = 1f;
			}
			else if (w.damageType == (int)Weapon.DamageType.Explosive)
			{
				CombatSkill.session["WeaponExplosive"] = 1f;
			}

			// Start-of-attack skills

			int tmpEffectsAttkCount2 = e.effects.Count;
			// The attacker's on-hit effects go first, then this equipment's own effects, in one
			// list.
			tmpEffectsAttkCount2 += c.effectOnAttackHit.Count;

			if (tmpEffectsAttkCount2 > 0) // has skills
			{
				List<CombatEffect> combatEffects = new List<CombatEffect>();
				combatEffects.AddRange(c.effectOnAttackHit);
				combatEffects.AddRange(e.effects);

				CombatSkill.PerformSkill(
					seqData.GetSeqStartAttack(),
					combatEffects,
					c,
					t,
					c.isTeam() ? leftChars : rightChars,
					c.isTeam() ? rightChars : leftChars,
					null,
					true,
					true
				);
			}

			// Start-of-defend skills

			int tmpEffectsDefenseCount2 = t.effectOnDefendHit.Count;

			if (tmpEffectsDefenseCount2 > 0)
			{
				CombatSkill.PerformSkill(
					seqData.GetSeqStartDefend(),
					t.effectOnDefendHit,
					t,
					c,
					t.isTeam() ? leftChars : rightChars,
					t.isTeam() ? rightChars : leftChars,
					null,
					false,
					true
				);
			}

			float tmpShieldDmg = 0;
			float tmpShipDmg = 0;
			float rawShpDmg = e.damageFinal;

			// Example: damageFinal 100 with glancing factors summing to 0.5 gives 50. With no
			// shield and DamageNoShield factors summing to 1.2, that becomes 60 before
			// CalculateDmg.
			rawShpDmg = CombatUtil.ApplyDmgMultiplier(rawShpDmg, w.damageType);

			if (rawShpDmg > 0)
			{
				// calculate result damage

				if (isGlancingBlow)
				{
					rawShpDmg *= (CombatSkill.multiplier["GlancingDamage"] + CombatSkill.multiplierWeapon["GlancingDamage"]);
				}

				if (isCritical)
				{
					rawShpDmg *= (CombatSkill.multiplier["CriticalDamage"] + CombatSkill.multiplierWeapon["CriticalDamage"]);
				}

				if (rawShpDmg < 0)
				{
					rawShpDmg = 0;
				}

				if (t.shieldHp > 0)
				{
					float prevShieldHp = t.shieldHp;

					// The shield is lowered per weapon, so later weapons in this loop see the
					// reduced shield.
					tmpShipDmg = CombatUtil.CalculateDmgAfterShield(rawShpDmg, w.damageType, t);

					tmpShieldDmg = (prevShieldHp - t.shieldHp);
				}
				else
				{
					tmpShipDmg = rawShpDmg;
					tmpShipDmg *= (CombatSkill.multiplier["DamageNoShield"] + CombatSkill.multiplierWeapon["DamageNoShield"]);
				}

				if (tmpShipDmg > 0)
				{
					tmpShipDmg = CombatUtil.CalculateDmg(tmpShipDmg, w.damageType, c, t);
					tmpShipDmg = Mathf.Round(tmpShipDmg);
				}
			}
			else
			{
				tmpShipDmg = 0;
				tmpShieldDmg = 0;
			}

			weaponResult.shipDmg = (int)tmpShipDmg;
			// Hull damage is applied only once, after the loop, so this caps against the original
			// hp. Example: with hp 100, 80 already counted and a 30 hit, the actual damage is 20.
			weaponResult.actualShipDmg = (totalShipDmg + weaponResult.shipDmg) > t.hp ? Mathf.Max((int)t.hp - totalShipDmg, 0) : weaponResult.shipDmg;
			weaponResult.shieldDmg = (int)tmpShieldDmg;
			weaponResult.infoIndex = weapCount;

			if (w.damageType == (int)Weapon.DamageType.Physical)
			{
				// Both attacker and target record the same shield-plus-hull amount per damage
				// type.
				c.totalWeaponDamageDealtPhysical += (weaponResult.shipDmg + weaponResult.shieldDmg);
				t.totalWeaponDamageDealtPhysical += (weaponResult.shipDmg + weaponResult.shieldDmg);
			}
			else if (w.damageType == (int)Weapon.DamageType.Energy)
			{
				c.totalWeaponDamageDealtEnergy += (weaponResult.shipDmg + weaponResult.shieldDmg);
				t.totalWeaponDamageDealtEnergy += (weaponResult.shipDmg + weaponResult.shieldDmg);
			}
			else if (w.damageType == (int)Weapon.DamageType.Explosive)
			{
				c.totalWeaponDamageDealtExplosive += (weaponResult.shipDmg + weaponResult.shieldDmg);
				t.totalWeaponDamageDealtExplosive += (weaponResult.shipDmg + weaponResult.shieldDmg);
			}

			c.totalWeaponDamageAll += (weaponResult.shipDmg + weaponResult.shieldDmg);
			t.totalWeaponDamageAll += (weaponResult.shipDmg + weaponResult.shieldDmg);

			totalShipDmg += (int)tmpShipDmg;
			totalDmg += (int)tmpShipDmg;
			totalDmg += (int)tmpShieldDmg;

			weapCount += 1;
		}

		// TotalDamage counts shield damage as well as hull damage.
		CombatSkill.session["TotalDamage"] = totalDmg;
		data.totalDmg = (int)CombatSkill.session["TotalDamage"];

		// All hull damage from the weapons lands in this single call.
		t.receiveDamage(totalShipDmg);

		// Session values are refreshed after the damage for the end-of-attack and end-of-defend
		// skills.
		CombatSkill.session["AttackerHpPercent"] = c.GetShipHpPercent();
		CombatSkill.session["DefenderHpPercent"] = t.GetShipHpPercent();

		if (t.shieldHp > 0)
		{
			CombatSkill.session["HasShield"] = 1f;
		}
		else
		{
			CombatSkill.session["HasShield"] = 0f;
		}

		/*
		 * End-of-attack skills
		 */

		int tmpEffectsEndAttackCount = c.effectEndAttack.Count;

		if (tmpEffectsEndAttackCount > 0) // has skills
		{
			CombatSkill.PerformSkill(
				seqData.GetSeqEndAttack(),
				c.effectEndAttack,
				c,
				t,
				c.isTeam() ? leftChars : rightChars,
				c.isTeam() ? rightChars : leftChars,
				null,
				true,
				false
			);
		}

		/*
		 * End-of-defend skills
		 */

		int tmpEffectsEndDefendCount = t.effectEndDefend.Count;

		if (tmpEffectsEndDefendCount > 0)
		{
			CombatSkill.PerformSkill(
				seqData.GetSeqEndDefend(),
				t.effectEndDefend,
				t,
				c,
				t.isTeam() ? leftChars : rightChars,
				t.isTeam() ? rightChars : leftChars,
				null,
				false,
				false
			);
		}

		// Dead ships are checked before playback is chosen. Quick playback is used only when
		// combat has not ended, so the final blow always plays in full.
		CheckForDeadShips();

		if (isSkipCutsceneFlg && !IsCombatEnded())
		{
			playCombatSingleRoundQuick(data, seqData);
		}
		else
		{
			playCombatSingleRound(data, seqData);
		}

		for (int i = 0; i < totalCount; i++)
		{
			if (chars[i] == null) { continue; }

			// Ships at exactly 0 hp get an explosion in the post-action phase. The flag stops a
			// later action from scheduling a second one.
			if (chars[i].hp == 0 && !chars[i].IsScheduledToExplode)
			{
				chars[i].IsScheduledToExplode = true;

				seqData.GetSeqPostAction().Add(ExplodeShip(chars[i]));
			}
		}

		c.ResetWeaponDamageDealtCounter();
		t.ResetWeaponDamageDealtCounter();
	}
}
