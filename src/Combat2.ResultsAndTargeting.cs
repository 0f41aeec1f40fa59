/*
 * Covers the end of combat, the per-frame loops, the action-button UI and target selection. Update
 * waits for sceneLoadingStage to reach 2, then initialises combat and pools. FixedUpdate scrolls
 * the attack-indicator textures and then calls ProcessCombatLoop. Player input comes in through
 * ToggleShipAction, ToggleWeaponActivation and OnGridSelect. These pick targets through the
 * GetSingleTarget overloads, which all filter with IsValidTarget, and they share
 * chars[char_active], the two formation grids and each ship's target, lastBasicAttackTarget and
 * lastSpecialTarget. At the end, ResCombatEnd takes the server reply, the end panels show loot and
 * then the summary, and BackToMainMenu chooses the next scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using SimpleJSON;

public partial class Combat2: MonoBehaviour {
	#region combat
	/// <summary>
	/// Builds a JSON object keyed by ship id as a string, with each ship's hpLeft as the value,
	/// from the first playerCount entries of leftChars. For example, ids 12 and 15 give
	/// {"12":340,"15":0}. With playerCount 0 the object has no fields.
	/// </summary>
	private string GetShipHpLeft()
	{
		JSONObject hpLeft = new JSONObject(JSONObject.Type.OBJECT);
		for (int i = 0; i < playerCount; ++i) {
			ShipCombat shipCombat = leftChars [i];
			hpLeft.AddField(shipCombat.id.ToString(), shipCombat.hpLeft);
		}
		return hpLeft.ToString();
	}
	/// <summary>
	/// Callback for the end-of-combat server reply. game_state and CombatBackup are changed before
	/// the error check, so the backup is cleared even when the reply fails.
	/// </summary>
	private void ResCombatEnd(string res) {
		game_state = "end_display";
		CombatBackup.Clear();
		SimpleJSON.JSONNode body = BgServer.HasError(res, true);
		// handle error condition first
		//	{"code":400,"errorType":"validationError","message":"Supplied failed to be authenticated","httpError":"Bad Request"}
		if (body == null) {
			// On a failed reply the state becomes "combat_error" and the loading animation is left
			// as it was; only a successful body reaches DisplayEndCombat.
			game_state = "combat_error";
			return;
		}

		ShowLoadingAnimation(false);	
		cep.DisplayEndCombat(body);
	}

	public void DisplayLoot() {
		Utils.ShowCanvasGroup(cep.panelLoot);
	}

	/// <summary>
	/// Replaces the loot and player panels with the summary panel and records the "summary" step in
	/// combatEndState.
	/// </summary>
	public void DisplayEndSummary() {
		Utils.HideCanvasGroup(cep.panelLoot);
		Utils.HideCanvasGroup(cep.panelPlayer);
		Utils.ShowCanvasGroup(cep.panelSummary);
		cep.shareResultsButton.gameObject.SetActive(true);
		combatEndState = "summary";
	}
	
	/// <summary>
	/// Leaves combat. The backup is cleared and timeScale is reset before any scene load, so the
	/// next scene does not inherit a paused or altered time scale. Destinations are checked in this
	/// order: a non-empty returnSceneOverride, then the "explore" state, then the second combat
	/// tutorial, which loads nothing here and hands off to TutorialController, and finally the main
	/// menu.
	/// </summary>
	public void BackToMainMenu () {
		CombatBackup.Clear();
		if (game_state == "end" || game_state == "end_display") {
			Utils.HideCanvasGroup(endPanel);
			endPanel.gameObject.SetActive (false);
		}
		Time.timeScale = 1;
		
		if (CombatState.returnSceneOverride != null && CombatState.returnSceneOverride != string.Empty) {
			string scene = CombatState.returnSceneOverride;
			// The override is cleared before loading so it is used for a single return only.
			CombatState.returnSceneOverride = string.Empty;
			SceneLoaderController.CallSceneLoader (scene);
			return;
		}
		else if (CombatState.state == "explore") {
			SceneLoaderController.CallSceneLoader("explore_combined");
			return;
		}

		if (CombatState.state == "combatTutorial2") {
			ShowLoadingAnimation(true);
			Utils.DebugLog (" >>> starting TutorialUnlockShip2");
			TutorialController.GetResourceForShip2Unlock ();
		} else {
			SceneLoaderController.CallSceneLoader("main_menu");
		}
	}

	/// <summary>
	/// Runs only in the combat2 scene. In FixedUpdate, Time.deltaTime is the fixed step, so a 0.02
	/// s step moves the texture offset by 0.01 each call, which is 0.5 units per second. The offset
	/// is read back from each material before it is changed, so the shared
	/// attackIndicatorAnimationOffset field is only scratch and the two indicators do not disturb
	/// each other.
	/// </summary>
	private void FixedUpdate() {
		if (Application.loadedLevelName != "combat2") return;
		
		// animation loop for attack indicator
		if (attackIndicator != null) {
			// Re-shows the player's indicator if it was hidden while a basic attack is queued and
			// a command is awaited.
			if (!attackIndicator.activeInHierarchy && isAwaitingPlayerCommand && chars[char_active] != null && chars[char_active].currentQueuedActionType == (int)CombatUtil.QueuedActionType.BasicAtk) {
				attackIndicator.SetActive(true);
			}
			if (attackIndicator.activeInHierarchy && lr != null) {
				attackIndicatorAnimationOffset = lr.material.mainTextureOffset.x;
				attackIndicatorAnimationOffset -= 0.5f * Time.deltaTime;
				lr.material.mainTextureOffset = new Vector2(attackIndicatorAnimationOffset, lr.material.mainTextureOffset.y);
			}
		}
		if (attackIndicatorEnemy != null && attackIndicatorEnemy.activeInHierarchy && lrEnemy != null) {
			attackIndicatorAnimationOffset = lrEnemy.material.mainTextureOffset.x;
			attackIndicatorAnimationOffset -= 0.5f * Time.deltaTime;
			lrEnemy.material.mainTextureOffset = new Vector2(attackIndicatorAnimationOffset, lrEnemy.material.mainTextureOffset.y);
		}
		
		// combat simulation loop 
		ProcessCombatLoop ();
	}
	
	/// <summary>
	/// Escape first closes an open skill-effect panel, and only otherwise asks to confirm leaving.
	/// The early return means the loading check waits until the next frame.
	/// </summary>
	private void Update() {
		if (Application.loadedLevelName != "combat2") return;

		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (SkillEffectPanel != null && SkillEffectPanel.activeInHierarchy) {
				SkillEffectPanel.SetActive(false);
			} else {
				ConfirmExitCombat();
			}

			return;
		}

		// end of scene loading; combat has ready to start
		if (sceneLoadingStage == 2) {
			// Resetting the stage to 0 first makes InitCombat and InitPools run only once per
			// load, in that order.
			sceneLoadingStage = 0;
			SceneLoaderController.HideLoaderProgress();
			InitCombat();
			InitPools();
		}
	}
	#endregion combat

	#region ui
	/// <summary>
	/// Maps a clicked grid cell back to a ship. isTeam selects the left (player) grid, and effects
	/// are listed only for ships that pass IsValidTarget.
	/// </summary>
	public void DisplaySkillEffects(GameObject go) {		
		GridInfo gridInfo = go.GetComponentInChildren<GridInfo>();
		if (gridInfo != null) {
			ShipCombat[,] thisGrid = gridInfo.isTeam ? leftFormationGrid : rightFormationGrid;
			if (IsValidTarget (thisGrid [gridInfo.row, gridInfo.col])) {
				ListSkillEffectsAffectingShip(thisGrid[gridInfo.row, gridInfo.col]);
			}
		}
	}

	/// <summary>
	/// For each valid enemy, both arrows are turned off first, then at most one is turned on from
	/// the damage-type effectiveness. Any result other than Ineffective or Effective leaves both
	/// arrows hidden.
	/// </summary>
	private void ShowEnemyShipArrows(int dmgType) {
		ShipCombat c = null;
		CombatShipStatusUnityUIScript s = null;
		for (int i = 0; i < rightChars.Length; ++i) {
			c = rightChars [i];
			if (!IsValidTarget(c))
				continue;

			s = c.shipStatusScript;
			if (s != null && s.UpArrow != null && s.DownArrow != null) {
				int combatAdvantage = CombatUtil.CalculateDamageTypeEffectiveness (dmgType, c);
				s.UpArrow.SetActive (false);
				s.DownArrow.SetActive (false);

				switch ((CombatUtil.DamageEffectiveness)combatAdvantage) {
					case CombatUtil.DamageEffectiveness.Ineffective:
						s.DownArrow.SetActive (true);
						break;

					case CombatUtil.DamageEffectiveness.Effective:
						s.UpArrow.SetActive (true);
						break;
				}
			}
		}
	}

	private void HideEnemyShipArrows () {
		ShipCombat c = null;

		for (int i = 0; i < rightChars.Length; ++i) {
			c = rightChars [i];
			if (!IsValidTarget(c))
				continue;

			if (c.shipStatusScript != null) {
				if (c.shipStatusScript.UpArrow != null) {
					c.shipStatusScript.UpArrow.SetActive (false);
				}
				if (c.shipStatusScript.DownArrow != null) {
					c.shipStatusScript.DownArrow.SetActive (false);
				}
			}
		}
	}
	/// <summary>
	/// Refreshes the active ship's buttons. The special button appears only when the special's id
	/// is in HARDCODED_SHIP_SPECIAL_IMPLEMENTED and the button has an icon image. Icons load
	/// through coroutines, so they may appear a few frames later.
	/// </summary>
	private void UpdateSkillIcons(ShipCombat c = null) {
		if (c == null) return;
		
		// show special button only if hardcoded in
		SkillBtnUnityUI skillBtn;
		if (HARDCODED_SHIP_SPECIAL_IMPLEMENTED != null && 
		    c.ship.special != null && 
		    HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id)) {
			skillBtn = ultiPanel.GetComponent<SkillBtnUnityUI>();
			
			if (skillBtn == null || skillBtn.iconSprite == null) {
				ultiPanel.gameObject.SetActive(false);
			} else {
				skillBtn.activeOverlay.gameObject.SetActive(false);
				skillBtn.cooldownOverlay.gameObject.SetActive(false);
				skillBtn.cooldownLabel.gameObject.SetActive(false);
				skillBtn.readyOverlay.gameObject.SetActive(false);
				StartCoroutine(Utils.SetTextureAssetBundle(c.ShipSpecialIconName, skillBtn.iconSprite, Utils.TextureType.Skill, true));
				ultiPanel.gameObject.SetActive(true);
			}
		} else {
			ultiPanel.gameObject.SetActive(false);
		}
		
		// Weapon slot i shows shipEquips[i]. Slots past the equip count, or with no weapon, are
		// hidden and made non-interactive. In tutorial button mode, interactable is left
		// untouched.
		for (int i = 0; i < weaponPanels.Length; i++) {
			skillBtn = weaponPanels[i].GetComponent<SkillBtnUnityUI>();
			if (skillBtn == null || skillBtn.iconSprite == null) continue;
			
			if (c.shipEquips != null && i < c.shipEquips.Count && c.shipEquips[i].weapon != null) {
				StartCoroutine(Utils.SetTextureAssetBundle(c.shipEquips[i].weapon.iconName, skillBtn.iconSprite, Utils.TextureType.Equipment, true));
				skillBtn.activeOverlay.gameObject.SetActive(c.shipEquips[i].isSelectedForActivation);
				skillBtn.iconSprite.gameObject.SetActive(true);
				skillBtn.accuracyLabel.gameObject.SetActive(true);
				if (!isCombatTutorialBtnMode) {
					skillBtn.btn.interactable = true;
				}
			} else {
				skillBtn.activeOverlay.gameObject.SetActive(false);
				skillBtn.iconSprite.gameObject.SetActive(false);
				skillBtn.accuracyLabel.gameObject.SetActive(false);
				if (!isCombatTutorialBtnMode) {
					skillBtn.btn.interactable = false;
				}
			}
			
			// Arrows are cleared here; UpdateWeaponAccuracyInfo sets them again once a basic
			// attack target is known.
			if (skillBtn.upArrow != null) {
				skillBtn.upArrow.SetActive(false);
			}
			
			if (skillBtn.downArrow != null) {
				skillBtn.downArrow.SetActive(false);
			}
		}
		
		UpdateSkillAvailability(c);
	}
	
	/// <summary>
	/// Basic attack and defend have no cooldown, so their overlays are simply cleared. The special
	/// is ready when currentCooldownTime is 0 or less.
	/// </summary>
	private void UpdateSkillAvailability(ShipCombat c = null) {
		if (c == null) return;
		
		SkillBtnUnityUI skillBtn = basicAtkPanel.GetComponent<SkillBtnUnityUI>();
		if (skillBtn != null) {
			skillBtn.readyOverlay.gameObject.SetActive(false);
			skillBtn.cooldownOverlay.gameObject.SetActive(false);
			skillBtn.cooldownLabel.gameObject.SetActive(false);
			skillBtn.activeOverlay.gameObject.SetActive(false);
		}
		skillBtn = defendPanel.GetComponent<SkillBtnUnityUI>();
		if (skillBtn != null) {
			skillBtn.readyOverlay.gameObject.SetActive(false);
			skillBtn.cooldownOverlay.gameObject.SetActive(false);
			skillBtn.cooldownLabel.gameObject.SetActive(false);
			skillBtn.activeOverlay.gameObject.SetActive(false);
		}
		
		skillBtn = ultiPanel.GetComponent<SkillBtnUnityUI>();
		if (skillBtn == null || skillBtn.iconSprite == null) {
			ultiPanel.gameObject.SetActive(false);
		} else if (c.ulti1.currentCooldownTime <= 0) {
			skillBtn.readyOverlay.gameObject.SetActive(true);
			if (!isCombatTutorialBtnMode) {
				skillBtn.btn.interactable = true;
			}
		} else {
			skillBtn.readyOverlay.gameObject.SetActive(false);
			if (!isCombatTutorialBtnMode) {
				skillBtn.btn.interactable = false;
			}
			
			// The fill is the share of the scaled cooldown still remaining. For example, base 10
			// with multiplier 0.8 gives 8 s; with 4 s left the fill is 0.5 and the label reads
			// "4.00s".
			float amount = c.ulti1.currentCooldownTime / (c.ulti1.baseCooldownTime * c.multiplierUltiCooldown);
			skillBtn.cooldownOverlay.fillAmount = amount;
			skillBtn.cooldownLabel.text = c.ulti1.currentCooldownTime.ToString("F2") + "s";
			skillBtn.cooldownLabel.gameObject.SetActive(true);
			skillBtn.cooldownOverlay.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Both the ship and its current target must be valid. Labels and arrows are filled only while
	/// a basic attack is queued; any other action blanks them.
	/// </summary>
	private void UpdateWeaponAccuracyInfo(ShipCombat c) {
		if (!IsValidTarget (c) || !IsValidTarget(c.target)) 
			return;
		
		if (c.shipEquips != null) {
			SkillBtnUnityUI skillBtn;
			for (int i = 0; i < c.shipEquips.Count; i++) {
				if (weaponPanels[i] == null || c.shipEquips[i] == null || c.shipEquips[i].weapon == null)
					continue;
				
				skillBtn = weaponPanels[i].GetComponent<SkillBtnUnityUI>();
				if (skillBtn == null)
					continue;
				
				if (c.currentQueuedActionType != (int)CombatUtil.QueuedActionType.BasicAtk) {
					skillBtn.accuracyLabel.text = string.Empty;
					
					if (skillBtn.upArrow != null) {
						skillBtn.upArrow.SetActive(false);
					}
					if (skillBtn.downArrow != null) {
						skillBtn.downArrow.SetActive(false);
					}
				}
				else {
					float val = CombatUtil.CalculateAccuracy (c.shipEquips [i].weapon.accuracy, c, c.target, c.shipEquips[i].weapon);
					
					// Accuracy is floored to a whole percent and clamped at zero. For example,
					// 0.876 shows "87%" and -0.1 shows "0%".
					skillBtn.accuracyLabel.text = Mathf.Max(Mathf.Floor (val * 100), 0) + "%";
					skillBtn.activeOverlay.gameObject.SetActive(c.shipEquips[i].isSelectedForActivation);
					
					int combatAdvantage = CombatUtil.CalculateDamageTypeEffectiveness (c.shipEquips [i].weapon.damageType, c.target);
					
					switch ((CombatUtil.DamageEffectiveness)combatAdvantage) {
						case CombatUtil.DamageEffectiveness.Ineffective:
							if (skillBtn.upArrow != null) {
								skillBtn.upArrow.SetActive(false);
							}
							if (skillBtn.downArrow != null) {
								skillBtn.downArrow.SetActive(true);
							}
							break;
							
						case CombatUtil.DamageEffectiveness.Effective:
							if (skillBtn.upArrow != null) {
								skillBtn.upArrow.SetActive(true);
							}
							if (skillBtn.downArrow != null) {
								skillBtn.downArrow.SetActive(false);
							}
							break;
						default:
							if (skillBtn.upArrow != null) {
								skillBtn.upArrow.gameObject.SetActive(false);
							}
							if (skillBtn.downArrow != null) {
								skillBtn.downArrow.gameObject.SetActive(false);
							}
							break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Counts equip slots marked for activation, returning 0 for a missing or invalid ship.
	/// </summary>
	private int NumOfWeaponsFired(ShipCombat c) {
		if (!IsValidTarget(c) || c.shipEquips == null) return 0;
		
		int weaponCount = 0;
		for (int i = 0; i < c.shipEquips.Count; i++) {
			if (c.shipEquips[i] == null || !c.shipEquips[i].isSelectedForActivation) continue;
			
			weaponCount++;
		}
		
		return weaponCount;
	}
	
	/// <summary>
	/// Weapons can be toggled only while a basic attack is queued, and the index must fit both
	/// weaponPanels and shipEquips. The selection flag is flipped before the button lookup, so it
	/// changes even if the panel has no SkillBtnUnityUI.
	/// </summary>
	public void ToggleWeaponActivation(int index = 0) {		
		ShipCombat a = chars[char_active];
		if (a == null || a.shipEquips == null || weaponPanels == null) return;
		if (index >= weaponPanels.Length || index >= a.shipEquips.Count) return;
		
		if (weaponPanels[index] == null || a.shipEquips[index] == null) return;
		if (a.currentQueuedActionType != (int)CombatUtil.QueuedActionType.BasicAtk) return;
		
		a.shipEquips[index].isSelectedForActivation = !a.shipEquips[index].isSelectedForActivation;

		SkillBtnUnityUI btnUI = weaponPanels [index].GetComponent<SkillBtnUnityUI> ();
		if (btnUI == null)
			return;

		btnUI.activeOverlay.gameObject.SetActive(a.shipEquips[index].isSelectedForActivation);
		
		UpdateBasicAttackInfo(a);
	}

	/// <summary>
	/// Pressing the action that is already queued cancels it: the next action is re-queued through
	/// QueueNextShipAction and the action UI and indicators are hidden. Any other action clears all
	/// six button overlays, picks a target for that action, and only then queues it.
	/// </summary>
	public void ToggleShipAction(int actionType = 0) {
		ShipCombat c = chars[char_active];
		if (c == null)
			return;

		ResetShipBeingTargeted();
		HideEnemyShipArrows ();
		
		if (c.currentQueuedActionType == actionType) {
			// cancel action
			QueueNextShipAction(c);
			isAwaitingPlayerCommand = false;

			ShowActionUI(false);
			targetIndicator.SetActive(false);
			ShowAttackIndicator (false, c.isTeam ());
			HideEnemyShipArrows ();
		}
		else {			
			// deselect all buttons
			SkillBtnUnityUI btnUI = basicAtkPanel.GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = ultiPanel.GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = defendPanel.GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			// weaponPanels is indexed 0 to 2 directly here, so this path expects at least three
			// weapon panels.
			btnUI = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			GameObject go = null;
			switch (actionType) {
				case (int)CombatUtil.QueuedActionType.BasicAtk:
					go = basicAtkPanel;
					// if reactivating a basic attack queue, don't reassign target if it's still valid
					if (IsValidTarget (c.lastBasicAttackTarget)) {
						c.target = c.lastBasicAttackTarget;
					}
					else {
						c.target = GetSingleTarget(c);
					}
					if (c.target != null) {
						AnimateAttackIndicator(c, c.target);
						ShowAttackIndicator (true, c.isTeam());					
						c.target.ShowBeingTargetedUI (true);
					}
					break;
				case (int)CombatUtil.QueuedActionType.ShipSpecial:
					go = ultiPanel;
					if (c.ship.special != null && HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id)) {
						// For a team ship, !c.isTeam() is false, so the lowest-HP search runs over
						// leftChars, which is the ship's own side. No indicator is drawn when the
						// healer itself is chosen.
						ShipCombat target = GetSingleTargetLeastHp(!c.isTeam());
						if (c != target && !target.isWarpingIn) {
							AnimateAttackIndicator(c, target);
							ShowAttackIndicator (true, c.isTeam());
							target.ShowBeingTargetedUI (true);
						}
						else {
							ShowAttackIndicator (false, c.isTeam());
						}
						c.target = target;					
					}
					else if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && 
					         c.ship.special != null && 
					         HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id)) {
						// if reactivating a special queue, don't reassign target (use the last cached target) if it's still valid

						if (IsValidTarget(c.lastSpecialTarget)) {
							c.target = c.lastSpecialTarget;
						}
						else if (HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY != null && 
							HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Contains(c.ship.special.id)) {
							// Targeting specials prefer the cached lastSpecialTarget, then the
							// lowest-HP enemy for listed ids, then the column search.
							c.target = GetSingleTargetLeastHp (c.isTeam ());
						}
						else {
							c.target = GetSingleTarget(c);
						}

						if (c.target != null) {
							AnimateAttackIndicator(c, c.target);
							ShowAttackIndicator (true, c.isTeam());					
							c.target.ShowBeingTargetedUI (true);
						}
					}
					else {
						ShowAttackIndicator (false, c.isTeam());
					}
					break;
				case (int)CombatUtil.QueuedActionType.Defend:
					go = defendPanel;
					ShowAttackIndicator (false, c.isTeam());
                    break;
			}
			
			// If the action type matched no case, or its button has no SkillBtnUnityUI, the method
			// returns before currentQueuedActionType is set, so nothing is queued.
			if (go == null) return;
			
			btnUI = go.GetComponent<SkillBtnUnityUI>();
			if (btnUI == null) {
                return;
			}
			
			// set btn to active toggle
			btnUI.activeOverlay.gameObject.SetActive(true);
			
			// queue as next action
			c.currentQueuedActionType = actionType;
			
			// display accuracy		
			UpdateWeaponAccuracyInfo(c);

			// display labels
			ShowActionInfo(c, actionType);
		}
	}
	
	/// <summary>
	/// Toggles HP panels for the first totalCount entries of chars. Deactivated ships are skipped,
	/// but ships at zero HP that are not deactivated are still toggled.
	/// </summary>
	private void ShowHpPanel (bool flg) {
		for (int i = 0; i < totalCount; ++i) {
			ShipCombat c = chars[i];
			if (c != null && c.statusPanel != null && !c.deactivated) {
				c.statusPanel.SetActive(flg);
			}
		}
	}

	private void ShowSingleHpPanel(ShipCombat c, bool flg) {
		if (IsValidTarget(c) && c.statusPanel != null) {
			c.statusPanel.SetActive(flg);
		}
	}
	
	/// <summary>
	/// Unlike ShowHpPanel, this also toggles countdown labels on deactivated ships.
	/// </summary>
	private void ShowActionTimerDisplay(bool flg) {
		for (int i = 0; i < totalCount; ++i) {
			ShipCombat c = chars[i];
			if (c != null && c.statusPanel != null && c.shipStatusScript != null) {
				c.shipStatusScript.CountdownLabel.gameObject.SetActive(flg);
			}
		}
	}
	
	#endregion ui

	#region target
	/// <summary>
	/// "combat_error" is not counted as ended.
	/// </summary>
	private bool IsCombatEnded() {
		if (game_state == "awaiting_end" || game_state == "end" || game_state == "end_display") {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// A ship can be targeted only if it exists, has HP above zero, is not deactivated and is not
	/// warping in. Every targeting path uses this rule.
	/// </summary>
	private bool IsValidTarget(ShipCombat c)
	{
		if (c == null || c.hp <= 0 || c.deactivated || c.isWarpingIn)
			return false;

		return true;
	}

	/// <summary>
	/// The opposing grid is chosen by charType "ai" here rather than by isTeam. The scan starts in
	/// the attacker's column and checks rows 0 to 2 (grid[row, col]), taking the first valid ship.
	/// If the column is empty it moves to the next column, wrapping around. For example, an
	/// attacker in column 2 checks column 2, then 0, then 1. It returns null if all nine cells
	/// fail.
	/// </summary>
	private ShipCombat GetSingleTarget(ShipCombat c) {
		ShipCombat t = null;
		ShipCombat[,] theirGrid = c.charType == "ai" ? leftFormationGrid : rightFormationGrid;
		int col = c.col;
		for (int i = 0; i < 3; ++i) {
			if (t != null)
				break;
			for (int j = 0; j < 3; ++j) {
				ShipCombat tgt = theirGrid[j, col];
				if (IsValidTarget(tgt))
				{
					t = tgt;
					break;
				}
			}
			col++;
			if (col >= 3) col = 0;
		}
		return t;
	}
		
	/// <summary>
	/// Searches only the given column of the side opposing the active ship, with no wrapping. It
	/// returns null for an out-of-range column or an empty column.
	/// </summary>
	private ShipCombat GetSingleTarget(int col)
	{
		if (col < 0 || col >= 3) 
		{
			return null;
		}
		
		ShipCombat c = chars[char_active];
		if (c == null) 
		{
			return null;
		}
		
		ShipCombat[,] grid;
		ShipCombat t = null;
		ShipCombat tgt = null;
		
		if (c.isTeam ()) {
			grid = rightFormationGrid;
		}
		else {
			grid = leftFormationGrid;
		}
		
		for (int i = 0; i < 3; i++) 
		{
			tgt = grid [i, col];
			if (IsValidTarget(tgt))
			{
				t = tgt;
				break;
			}
		}
		
		return t;
	}
	
	/// <summary>
	/// Returns the ship at one exact cell, or null if that cell fails IsValidTarget. selectAllyFlg
	/// makes the active ship's own grid the one searched.
	/// </summary>
	private ShipCombat GetSingleTarget(int col, int row, bool selectAllyFlg = false)
	{
		if (col < 0 || col >= 3) 
		{
			return null;
		}
		if (row < 0 || row >= 3)
		{
			return null;
		}
		
		ShipCombat c = chars[char_active];
		if (c == null) 
		{
			return null;
		}
		
		ShipCombat[,] grid;
		ShipCombat t = null;

		if (c.isTeam ()) {
			if (selectAllyFlg) {
				grid = leftFormationGrid;
			}
			else {
				grid = rightFormationGrid;
			}
		} else {
			if (selectAllyFlg) {
				grid = rightFormationGrid;
			}
			else {
				grid = leftFormationGrid;
			}
		}

		if (IsValidTarget(grid[row, col])) {
			t = grid [row, col];
		}
		
		return t;
	}

	/// <summary>
	/// Returns the valid ship with the lowest hp/hpMax ratio, with ties kept by the first found. If
	/// every valid ship is at full ratio, so percent stays 1.0, it returns the lowest absolute HP
	/// instead. For example, 50/100 and 80/200 give the second ship (0.4); 100/100 and 200/200 give
	/// the first (100 HP). It returns null when no ship is valid.
	/// </summary>
	private ShipCombat GetSingleTargetLeastHp(bool fromEnemy = true) {
		float percent = 1.0f;
		float p = 0f;
		ShipCombat result = null;
		ShipCombat fallback = null;
		ShipCombat leastHp = null;

		ShipCombat[] defenders = fromEnemy ? rightChars : leftChars;
		if (defenders == null)
			return null;
		
		for (int i = 0; i < defenders.Length; i++)
		{
			if (!IsValidTarget(defenders[i]))
				continue;

			p = defenders[i].hp / defenders[i].hpMax;
			if (fallback == null || percent > p) {
				fallback = defenders [i];
				percent = p;
			}
			if (leastHp == null || leastHp.hp > defenders[i].hp) {
				leastHp = defenders [i];
			}
		}

		if (percent == 1.0f && leastHp != null) {
			result = leastHp;
		} else {
			result = fallback;
		}

		return result;
	}
	
	/// <summary>
	/// Column-only retargeting. It works only while the attack indicator is visible, for a player
	/// ship, outside autoplay, and for a basic attack or a special allowed by
	/// HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING. When that list is null, every special passes.
	/// </summary>
	public void SwitchTarget(int col) {		
		if (col < 0 || col >= 3 || chars == null) 
		{
			return;
		}
		
		// process selection only when indicator is visible (player can plan)
		if (attackIndicator == null || !attackIndicator.activeInHierarchy)
		{
			return;
		}
		
		ShipCombat c = chars[char_active];
		if (c == null) 
		{
			return;
		}
		
		if (!c.isTeam()) 
		{
			return;	
		}

		if (isAutoPlayFlg)
		{
			return;	
		}

		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.ShipSpecial) {
			if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && c.ship.special != null && 
			    !HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id)) {
				return; // don't process ship's special if not hardcoded
			}
		}
		else if (c.currentQueuedActionType != (int)CombatUtil.QueuedActionType.BasicAtk) {
			return;
		}

		ShipCombat newTarget = GetSingleTarget(col);	
		// process new target only when it is still available
		if (newTarget == null) 
		{
			return;
		}

		// Picking the current basic-attack target again changes nothing.
		if (c.target == newTarget && c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.BasicAtk)
		{
			return;
		}

		c.target = newTarget;

		AnimateAttackIndicator(c, newTarget);
		
		// hide previous targeting indicators
		ResetShipBeingTargeted();
		
		// update accuracy labels
		UpdateWeaponAccuracyInfo(c);
		
		newTarget.ShowBeingTargetedUI (true);

		// Weapon overlays are hidden for specials because weapon toggling applies only to basic
		// attacks.
		if (c.currentQueuedActionType != (int)CombatUtil.QueuedActionType.BasicAtk) {
			SkillBtnUnityUI btnUI = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Tries to retarget to the clicked cell, where isTeam says whether that cell is on the
	/// player's side. It returns true only when the target actually changed. A false return makes
	/// OnGridSelect show the ship's skill effects instead.
	/// </summary>
	public bool CanSwitchTarget(int col, int row, bool isTeam = false)
	{
		if (col < 0 || col >= 3 || row < 0 || row > 3 || chars == null) 
		{
			return false;
		}

		ShipCombat c = chars[char_active];

		ShipCombat newTarget = null;
		if (c == null || !c.isTeam() || isAutoPlayFlg) {
			return false;
		}
		
		if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.ShipSpecial) {
			if (HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING != null && c.ship.special != null &&
			    !HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Contains(c.ship.special.id)) {
				return false; // don't process ship's special if not hardcoded
			}

			// select corresponding ally/enemy if needed for special
			if (HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP != null && HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Contains(c.ship.special.id)) {
				if (HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id)) {
					if (!isTeam) return false;

					newTarget = GetSingleTarget(col, row, true);
				} else {
					if (isTeam) return false;

					newTarget = GetSingleTarget(col, row, false);
				}
			} else {
				if (isTeam) return false;
				
				newTarget = GetSingleTarget(col);
			}

			// The cache is written before the checks below, so it can hold null or a ship from a
			// different row than the one clicked.
			c.lastSpecialTarget = newTarget;
		}
		else if (c.currentQueuedActionType == (int)CombatUtil.QueuedActionType.BasicAtk) {
			if (isTeam) return false;

			// Ship classes 5 and 8 target the exact clicked cell; every other class takes the
			// first valid ship in the clicked column.
			if (c.shipclass.id == 5 || c.shipclass.id == 8) {
				newTarget = GetSingleTarget(col, row, false);
			}
			else {
				newTarget = GetSingleTarget(col);
			}
			c.lastBasicAttackTarget = newTarget;
		} else {
			return false;
		}

		// process new target only when it is still available
		if (newTarget == null || newTarget.row != row || c.target == newTarget) 
		{
			return false;
		}
		
		c.target = newTarget;
		
		AnimateAttackIndicator(c, newTarget);
		
		// hide previous targeting indicators
		ResetShipBeingTargeted();
		
		// update accuracy labels
		UpdateWeaponAccuracyInfo(c);
		
		newTarget.ShowBeingTargetedUI (true);

		if (c.currentQueuedActionType != (int)CombatUtil.QueuedActionType.BasicAtk) {
			SkillBtnUnityUI btnUI = weaponPanels[0].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[1].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
			
			btnUI = weaponPanels[2].GetComponent<SkillBtnUnityUI>();
			if (btnUI != null) {
				btnUI.activeOverlay.gameObject.SetActive(false);
			}
		}

		return true;
	}
	
	/// <summary>
	/// A click first tries retargeting; only when that does not happen are the clicked ship's skill
	/// effects shown.
	/// </summary>
	public void OnGridSelect(GameObject go) {
		GridInfo gridInfo = go.GetComponentInChildren<GridInfo>();
		if (gridInfo == null) {
			return;
		}

		if (!CanSwitchTarget(gridInfo.col, gridInfo.row, gridInfo.isTeam)) {
			// no simulation. display beeing targeted overlay and cascade info
			DisplaySkillEffects(go);
		}
	}
	
	/// <summary>
	/// Waits delay seconds of scaled time, counting frame by frame. DisplayPlayerActionUI then
	/// re-checks autoplay, the active ship and combat end, because these may have changed during
	/// the wait.
	/// </summary>
	private IEnumerator DisplayPlayerActionUICoroutine(float delay) {
		float elapsedTime = 0;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		DisplayPlayerActionUI();
	}
	
	private void DisplayPlayerActionUI() {
		ShipCombat c = chars[char_active];
		if (isAutoPlayFlg || c == null || !c.isTeam() || IsCombatEnded()) {
			return;
		}
		
		ShowActionUI(true);
		ShowHpPanel(true);
	}
	
	private void ShowActionUI(bool flg) {
		actionInfoPanel.gameObject.SetActive(flg);
		actionPanel.gameObject.SetActive(flg);
	}

	/// <summary>
	/// A positive amount lowers the shield target and a negative one raises it; the sound plays
	/// only on a raise, and only when a sound name is given. The bar moves from the shown value to
	/// the target over 1/speed = 0.2 s, in whole numbers. For example, 50 with amount 20 goes
	/// toward 30 and shows 40 at t 0.5.
	/// </summary>
	public IEnumerator UpdateShieldBar(ShipCombat target, float amount, string sfx = "") {
		if (target == null)
			yield break;
		target.displayShieldTarget -= amount;
		float displayShield = target.displayShield;
		float targetShield = target.displayShieldTarget;
		float speed = 5;
		float t = 0;
		ShowHpPanel(true);
		if (amount < 0 && sfx != string.Empty) {
			AudioManager.current.play_sfx(sfx, false); 
		}
		while (t < 1.0f) {
			// If another call changes displayShieldTarget mid-animation, this coroutine stops, and
			// the newer one animates from the value currently displayed.
			if (targetShield != target.displayShieldTarget) {
				yield break;
			}
			t += Time.deltaTime * speed;
			if (t > 1.0f)
				t = 1.0f;
			target.displayShield = Mathf.Round(Mathf.Lerp(displayShield, targetShield, t));
			target.shieldBar.value = target.displayShield;
			yield return null;
		}
		yield return null;
	}
	#endregion target
}
