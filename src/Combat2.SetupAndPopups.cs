/*
 * Sets up a combat scene and shows floating damage numbers for the Combat2 component. InitPools
 * registers object pools for popup labels, for the effects named by every ship's weapons and for a
 * fixed list of shared effects, then preloads them. InitPools reads chars, so the fleet must be
 * assigned before it runs. InitCombat copies fleet state from CombatState, places ships on their
 * formation slots through InitShipFormation, picks music and starts any pending tutorial. Popup
 * text is spawned from the "PopupTextUnityUI" pool, animated by three coroutines and handed back
 * to the pool by a timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic; 
using UniRx;

public partial class Combat2 : MonoBehaviour {

	/// <summary>
	/// Each pool is keyed by the same string that follows "FX/" or "GUI/" in its resource path.
	/// Spawn code must therefore ask for exactly that string, subfolder included. Every pool is set
	/// to LimitReachedAction.Recycle once its MaxInstances cap is hit, and Preload runs last, after
	/// every pool is registered.
	/// </summary>
	void InitPools() {
		//Popup Text
		PoolManager.ObjectPool poolPopupText = PoolManager.Pool.AddPool ("PopupTextUnityUI", Resources.Load ("GUI/PopupTextUnityUI") as GameObject);
		// Settings are applied only when AddPool hands back a pool. A null result leaves nothing
		// configured for that key.
		if (poolPopupText != null) {
			poolPopupText.MaxInstances = 20;
			poolPopupText.InitialPoolSize = 20;
			poolPopupText.AllowReparenting = true;
			poolPopupText.LimitReached = PoolManager.LimitReachedAction.Recycle;
		}
		
		// Walks every weapon slot of every ship in chars. Each of the three optional prefab names
		// on a weapon gets its own pool loaded from Resources/FX. A name that is null or empty is
		// skipped.
		for (int index = 0; index < chars.Length; index++) {
			ShipCombat ship = chars [index];
			List<PlayerInventory> weapons = ship.shipWeapons;
			for(int windex = 0; windex < weapons.Count; windex ++) {
				PlayerInventory weaponI = weapons[windex];
				Weapon weapon = weaponI.item as Weapon;
				//Weapon Explosion
				if(weapon.prefabExplosion != null && weapon.prefabExplosion != string.Empty)
				{
					// The weapon's prefab name serves as both the pool key and the path under FX/,
					// so a ship that spawns this effect uses the bare name.
					PoolManager.ObjectPool poolWeaponExplosion = PoolManager.Pool.AddPool (weapon.prefabExplosion , Resources.Load ("FX/" + weapon.prefabExplosion) as GameObject);
					if (poolWeaponExplosion != null) {
						poolWeaponExplosion.MaxInstances = 100;
						poolWeaponExplosion.InitialPoolSize = 30;
						poolWeaponExplosion.AllowReparenting = true;
						poolWeaponExplosion.LimitReached = PoolManager.LimitReachedAction.Recycle;
					}
				}
				//Weapon Onshoot
				if(weapon.prefabOnshoot != null && weapon.prefabOnshoot != string.Empty)
				{
					PoolManager.ObjectPool poolWeaponOnShoot = PoolManager.Pool.AddPool (weapon.prefabOnshoot , Resources.Load ("FX/" + weapon.prefabOnshoot) as GameObject);
					if (poolWeaponOnShoot != null) {
						poolWeaponOnShoot.MaxInstances = 100;
						poolWeaponOnShoot.InitialPoolSize = 30;
						poolWeaponOnShoot.AllowReparenting = true;
						poolWeaponOnShoot.LimitReached = PoolManager.LimitReachedAction.Recycle;
					}
				}

				//Weapon Prefab
				if(weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty)
				{
					PoolManager.ObjectPool poolWeapon = PoolManager.Pool.AddPool (weapon.prefabWeapon , Resources.Load ("FX/" + weapon.prefabWeapon) as GameObject);
					if (poolWeapon != null) {
						poolWeapon.MaxInstances = 100;
						poolWeapon.InitialPoolSize = 30;
						poolWeapon.AllowReparenting = true;
						poolWeapon.LimitReached = PoolManager.LimitReachedAction.Recycle;
					}
				}
			}
		}

		//Effect
		PoolManager.ObjectPool poolEffectStage2Scene = PoolManager.Pool.AddPool ("fx_WarpJumpOut_blue_linear" , Resources.Load ("FX/fx_WarpJumpOut_blue_linear") as GameObject);
		if (poolEffectStage2Scene != null) {
			poolEffectStage2Scene.MaxInstances = 5;
			poolEffectStage2Scene.InitialPoolSize = 5;
			poolEffectStage2Scene.AllowReparenting = true;
			poolEffectStage2Scene.LimitReached = PoolManager.LimitReachedAction.Recycle;
		}

		// The key keeps its "Explosions/" subfolder because the resource path is built as "FX/"
		// plus the key, giving "FX/Explosions/Death_Explosion".
		PoolManager.ObjectPool poolEffectDeathExplosion = PoolManager.Pool.AddPool ("Explosions/Death_Explosion" , Resources.Load ("FX/Explosions/Death_Explosion") as GameObject);
		if (poolEffectDeathExplosion != null) {
			poolEffectDeathExplosion.MaxInstances = 10;
			poolEffectDeathExplosion.InitialPoolSize = 10;
			poolEffectDeathExplosion.AllowReparenting = true;
			poolEffectDeathExplosion.LimitReached = PoolManager.LimitReachedAction.Recycle;
		}
		
		// Shared effects that are not tied to a particular weapon. Entries such as
		// "Engine/fx_BlueThruster" or "Shield/Defensive Matrix" include a subfolder, and that full
		// string is the pool key used when spawning.
		List<string> allFx = new List<string>();
		//mostly used FX
		allFx.Add("Engine/fx_BlueThruster");
		allFx.Add("fx_Fireball2");
		allFx.Add("fx_ChainExplosion"); // Electroweapon Skill
		allFx.Add("fx_LaserOnShootGreen");
		allFx.Add("fx_BlueLaserFire");
		allFx.Add("fx_GreenHealBeam");
		allFx.Add("fx_BlueHealBeam");
		allFx.Add("fx_HealParticles");
		allFx.Add("fx_HealParticlesBlue");
		allFx.Add("fx_Missile2");
		allFx.Add("fx_Explosion1");
		allFx.Add("fx_CannonFire1");
		allFx.Add("fx_CannonFire2");
		allFx.Add("fx_MiningunMuzzleFlash");
		allFx.Add("fx_CannonProjectile");
		allFx.Add("fx_CannonProjectile2");
		allFx.Add("fx_Explosion3");
        allFx.Add("fx_FireRamShield");

		allFx.Add("fx_LaserChargingRed");
		allFx.Add("fx_RedLaserFire2");
		allFx.Add("fx_RubyRay");
		allFx.Add("fx_RubyRayLight");
		allFx.Add("fx_RedSparksExplosion");
		allFx.Add("fx_UfoSpecial");
		allFx.Add("Shield/ShieldOverCharge");
		allFx.Add("Shield/Defensive Matrix");

        allFx.Add("fx_MissileMegaton");
        allFx.Add("fx_MissileMegatonExplosion");

        allFx.Add("fx_SingleRedLaser");
        allFx.Add("fx_RedSparksExplosionShort");
        allFx.Add("fx_Firebolt");
        allFx.Add("fx_OrangeParticlesCharging");
        allFx.Add("fx_SuperMassCannon_shoot");
        allFx.Add("fx_SuperMassCannon_Projectile");
        allFx.Add("fx_SuperMassCannon_explosion");
        allFx.Add("fx_Chargeup");
        allFx.Add("fx_RedFireball");
        allFx.Add("fx_RedFireballExplosion");
        allFx.Add("fx_FireLance_start");
        allFx.Add("fx_FireLance");
        allFx.Add("fx_Firelance_Explosion");
        allFx.Add("fx_OrangeSparksExplosionShort");
        allFx.Add("fx_LightningStormExplosion");
        allFx.Add("fx_LightningStormExplosionShockwave");
        allFx.Add("fx_DevastatorCannonsExplosions");
        allFx.Add("fx_DevastatorCannonsFire");
        allFx.Add("fx_OrangeLaserFire2");
        
        allFx.Add("fx_SpectralCannon");

        allFx.Add("fx_RaystormLaserFire");
        allFx.Add("fx_RaystormLaser");
        allFx.Add("fx_RaystormExplosion");

		// Empty entries are skipped. Every other entry gets the same limits: 30 instances created
		// up front and at most 100.
		for (int index = 0; index < allFx.Count; index++) {
			if(allFx[index] == string.Empty) {
				continue;
			}
			
			PoolManager.ObjectPool poolFX = PoolManager.Pool.AddPool (allFx [index], Resources.Load ("FX/" + allFx [index]) as GameObject);
			if (poolFX != null) {
				poolFX.MaxInstances = 100;
				poolFX.InitialPoolSize = 30;
				poolFX.AllowReparenting = true;
				poolFX.LimitReached = PoolManager.LimitReachedAction.Recycle;
			}
		}

        // This pool holds a ship prefab loaded from Resources/Ships rather than from FX. It starts
        // with all 16 of its allowed instances.
        PoolManager.ObjectPool poolMolochHeavyBomber = PoolManager.Pool.AddPool("MolochHeavyBomber", Resources.Load("Ships/MolochHeavyBomber") as GameObject);
        if (poolMolochHeavyBomber != null)
        {
            poolMolochHeavyBomber.MaxInstances = 16;
            poolMolochHeavyBomber.InitialPoolSize = 16;
            poolMolochHeavyBomber.AllowReparenting = true;
            poolMolochHeavyBomber.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // This projectile pool is sized differently from the list above: 64 instances created up
        // front out of a cap of 80.
        PoolManager.ObjectPool poolFX_CannonProjectile3 = PoolManager.Pool.AddPool("fx_CannonProjectile3", Resources.Load("FX/fx_CannonProjectile3") as GameObject);
        if (poolFX_CannonProjectile3 != null)
        {
            poolFX_CannonProjectile3.MaxInstances = 80;
            poolFX_CannonProjectile3.InitialPoolSize = 64;
            poolFX_CannonProjectile3.AllowReparenting = true;
            poolFX_CannonProjectile3.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }
		PoolManager.Pool.Preload ();
	}

	/// <summary>
	/// Picks the backdrop scene name in order of precedence. It starts from a default, then the
	/// selected stage's scene if one is set, then the scene of the matching resource node. In pvp
	/// the name is always overwritten with one of two scenes. After the asset bundle has loaded
	/// into spaceSceneHolder, sceneLoadingStage is bumped so the loading sequence can advance.
	/// </summary>
	IEnumerator InitSpaceScene() {

        string spaceName = "SpaceScene_MainMenu";
        if (CombatState.selectedStage != null && CombatState.selectedStage.stage.scene != null && CombatState.selectedStage.stage.scene != string.Empty)
        {
            spaceName = CombatState.selectedStage.stage.scene;
        }
        // A resourceNodeId of 0 means no node was chosen. Otherwise the ResourceNode config table
        // is scanned for the first entry with that id. The scan stops at that entry even when its
        // scene is empty, in which case the earlier name is kept.
        if (CombatState.resourceNodeId != 0) {
            Hashtable htResourceNodes = (Hashtable)GameState.configs["ResourceNode"];

            foreach (DictionaryEntry spacenode in htResourceNodes) {
                ResourceNode oneNode = (spacenode.Value as ResourceNode);

                if (CombatState.resourceNodeId == oneNode.id) {
                    if (oneNode.scene != null && oneNode.scene != string.Empty) {
                        spaceName = oneNode.scene;
                    }
                    break;
                }
            }
        }

		//PVP
		if( CombatState.state == "pvp" ){
			// Random.Range for floats can return both ends, so values in [0, 0.5] pick the main
			// menu scene and values in (0.5, 1] pick the blue scene, roughly an even split.
			float randomNumber = UnityEngine.Random.Range(0.0f, 1.0f);
			if( randomNumber <= 0.5f ){
				spaceName = "SpaceScene_MainMenu";
			}else {
				spaceName = "SpaceScene_Blue2";
			}
		}

		// Waiting on the nested coroutine makes sure sceneLoadingStage only increments after the
		// bundle load has finished.
		yield return StartCoroutine(Utils.GetSpaceSceneAssetBundle(spaceName, spaceSceneHolder, new Vector3()));
		
		sceneLoadingStage ++;
	}

	/// <summary>
	/// Records the camera's starting pose before attaching the follow script. defaultLookAt is the
	/// forward direction scaled by 1000, measured from the world origin rather than from the
	/// camera. The follow script is attached with no target, so the camera stays put until one is
	/// assigned.
	/// </summary>
	void InitCombat() {
		Debug.Log ("INIT COMBAT");
		defaultCamPos = Camera.main.transform.position;
		defaultCamRotation = Camera.main.transform.rotation;
		defaultLookAt = Camera.main.transform.forward*1000f;
		defaultFov = Camera.main.fieldOfView;
		cameraFollowScript = Camera.main.gameObject.AddComponent<SmoothFollowCSharp> ();
		if (cameraFollowScript != null) {
			cameraFollowScript.target = null;
			cameraFollowScript.distance = 1.5f;
			cameraFollowScript.height = 0.8f;
			cameraFollowScript.heightDamping = 100f;
			cameraFollowScript.rotationDamping = WEAPON_TRAVEL_DISTANCE;
		}
		Camera.main.gameObject.AddComponent<F3DTime> ();


		// Fleet data is copied from CombatState before InitShipFormation, because that method
		// reads chars and returns early when it is null.
		playerCount = CombatState.playerCount;
		enemyCount = CombatState.enemyCount;
		totalCount = CombatState.totalCount;
		chars = CombatState.chars;
		leftChars = CombatState.leftChars;
		rightChars = CombatState.rightChars;

		leftFormationGrid = CombatState.leftFormationGrid;
		rightFormationGrid = CombatState.rightFormationGrid;

		InitShipFormation ();	

        List<string> bgmCombat = new List<string>();
		bgmCombat.Add ("ambushed");
		bgmCombat.Add ("digital_soldier");
		bgmCombat.Add ("joy_ride");
		bgmCombat.Add ("techno");
		// The int overload of Random.Range excludes its maximum, so with four tracks bgmIndex is 0
		// to 3.
		int bgmIndex = UnityEngine.Random.Range(0, bgmCombat.Count);
		AudioManager.current.play_bgm (bgmCombat[bgmIndex],true);

		// Each tutorial flag is cleared after its setup runs, so a later InitCombat won't repeat
		// it. InitShipFormation has already run above and still sees isCombatTutorial as true.
		if (CombatState.isCombatTutorial) {
			initCombatTutorial();
			CombatState.isCombatTutorial = false;
		}
		if (CombatState.isCombatTutorial2) {
			initCombatTutorial2();
			CombatState.isCombatTutorial2 = false;
		}

		ShowActionTimerDisplay (isShowingActionTimer);
	}

	/// <summary>
	/// Builds each ship in chars at its formation slot. The slot index is row * MAX_COL + col; for
	/// example, if MAX_COL were 5, row 1 column 2 would map to slot 7. Team ships use leftFormation
	/// and all others use rightFormation. Each ship then gets its model, shield, colliders, special
	/// skill, thrusters, charge effect, status panel and a starting action value.
	/// </summary>
	void InitShipFormation() {
		int colCount = MAX_COL;

		// With no fleet data the player sees a close-only message and no ships are built.
		if (chars == null) {
			MessageControllerNew.ShowMessage ("Error loading fleet data.", MessageControllerNew.Type.Close);
			return;
		}
		
		//=== add formation bonuses of equiped skills ===
		CombatSkill.ProcessAdditionalStatSkillEffects();
		//===============================
		
		//=== creates prefabs for each ship ===
		foreach (ShipCombat ship in chars) {
			int index = ship.row * colCount + ship.col;

			GameObject[] formation;

            if (ship.isTeam()) {
                formation = leftFormation;
            } else {
                formation = rightFormation;
            }
			
			GameObject positionHolder = formation[index];

			GameObject go;
			ShipPrefabScript scr;
            // When the prefab can't be loaded, Instantiate receives null and throws. The catch
            // logs the prefab and ids, then builds the "VonHoeppner" ship in its place so the slot
            // is never left empty.
            try
            {
                go = Instantiate(Resources.Load("Ships/" + ship.ship.shipPrefab, typeof(GameObject)), positionHolder.transform.position, positionHolder.transform.rotation) as GameObject;
                scr = go.GetComponent<ShipPrefabScript>();
            }
            catch (Exception exc) {
                Debug.LogError("Asset not found " + ship.ship.shipPrefab + " " + ship.ship.id + " " + ship.id);
                if (exc != null)
                {
                    Debug.LogError(exc.ToString());
                }
                go = Instantiate(Resources.Load("Ships/VonHoeppner", typeof(GameObject)), positionHolder.transform.position, positionHolder.transform.rotation) as GameObject;
                scr = go.GetComponent<ShipPrefabScript>();
            }
			// Parenting to the slot holder keeps the ship at its formation position if the holder
			// moves.
			go.transform.parent = positionHolder.transform;
			
			ship.shipGo = go;
			
			ship.Init(positionHolder);
			
			// When the prefab has no ShipPrefabScript, this block and all of the setup that
			// follows (shield, engines, status panel, action bar) are skipped for that ship.
			if (scr != null) {
				scr.id = (int)ship.id;
				scr.skinId = ship.skinId;
				scr.ship = ship.ship;
				scr.InitModel();
			}
			
			if(scr != null) {
				// Swaps in the equipped shield's prefab. If a shield collider was already there,
				// its world scale is reused and stored on the ship, and the old collider is
				// destroyed; otherwise a scale of 2 is used. The new shield is wired back to the
				// ship and enabled.
				if(ship.shipShield != null && ship.shipShield.item != null && (ship.shipShield.item as Shield).shieldPrefab!=null) {
					string newShieldPrefab = (ship.shipShield.item as Shield).shieldPrefab;
					Vector3 shieldColliderScaleSize = new Vector3(2f,2f,2f);
					//clear prefab before copying new prefab
					if(scr.ShipShieldCollider != null) {
						shieldColliderScaleSize = scr.ShipShieldCollider.transform.lossyScale;
                        ship.shieldScale = shieldColliderScaleSize;
						Destroy(scr.ShipShieldCollider);
					}
					GameObject shieldPrefab = Instantiate(Resources.Load("FX/Shield/" + newShieldPrefab),ship.go.transform.position,ship.go.transform.rotation) as GameObject;
					// localScale is set while the object has no parent. Assigning transform.parent
					// afterwards keeps the world transform, so the shield ends up at the chosen
					// world scale, not that scale multiplied by the ship's.
					shieldPrefab.transform.localScale = shieldColliderScaleSize;
					shieldPrefab.transform.parent = go.transform;
					scr.ShipShieldCollider = shieldPrefab;
					ShipShieldColliderScript shieldScript = scr.ShipShieldCollider.GetComponentInChildren<ShipShieldColliderScript>();
					if(shieldScript != null) shieldScript.parentShip = ship;
					scr.SetShipShieldCollider(true);
				}
				
				if(scr.ShipCollider != null) {
					scr.SetShipCollider(true);

					ShipColliderScript colliderScript = scr.ShipCollider.GetComponentInChildren<ShipColliderScript>();
					if(colliderScript != null) colliderScript.parentShip = ship;
				}
				
				InitShipSpecial(ship);
				//engine
				//init engines
				if(ship.ship.id==22||ship.ship.id==40||scr.isMecha==true) {
					foreach(Transform child in ship.shipGo.transform) {
						if(child.name.Equals("EnginePosition")) { 
							GameObject engine = Instantiate(Resources.Load ("FX/Engine/fx_OrangeThruster"), child.transform.position, child.transform.rotation) as GameObject;
							engine.transform.parent = child.transform;
							engine.SetActive(true);
						}
					}
					MechaPrefabScript mechaScr = go.GetComponent<MechaPrefabScript>();
					if(mechaScr!=null&&mechaScr.AllThrusters!=null&&mechaScr.AllThrusters.Length>0){
						foreach (GameObject thruster in mechaScr.AllThrusters) {
							GameObject engine = Instantiate(Resources.Load ("FX/Engine/fx_OrangeThruster"), thruster.transform.position, thruster.transform.rotation) as GameObject;
							engine.transform.parent = thruster.transform;
							engine.SetActive(true);
						}
						// The upper thruster holder is hidden only when the mecha has at least one
						// entry in AllThrusters.
						mechaScr.UpperThrustersHolder.SetActive(false);
					}
				}else {
					foreach(Transform child in ship.shipGo.transform) {
						if(child.name.Equals("EngineHolder")) { 
							GameObject engine = Instantiate(Resources.Load ("FX/Engine/fx_BlueThruster"), child.transform.position, child.transform.rotation) as GameObject;
							engine.transform.parent = child.transform;
							engine.SetActive(true);
						}
					}
				}
				//charge
				GameObject chargeEffect = Instantiate(Resources.Load ("FX/fx_ChargingUp"), ship.go.transform.position, ship.go.transform.rotation) as GameObject;
				// The charge effect is parented to the ship so it follows it. It starts hidden
				// until a charge is shown.
				chargeEffect.transform.SetParent(ship.go.transform);
				ship.chargingEffect = chargeEffect;
				ship.ShowChargingEffect(false);
				
				//====== SHIP STATUSES ======
                CreateStatusPanel(ship);
				//========================
				
				if(ship.shipEquips != null) {
					//show all equips activation
					for(int i=0;i<ship.shipEquips.Count;i++) {
						// Null entries in shipEquips are skipped. Every other equip starts marked
						// for activation.
						if(ship.shipEquips[i]!=null) {
							ship.shipEquips[i].isSelectedForActivation = true;
						}
					}
				}
				// Each ship starts with its action bar half full. If the max action were 100, the
				// ship would begin at 50.
				ship.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
				ship.AddShipAction(ship.currentMaxAction*0.5f,true);

				// Team ships in the combat tutorial start 30 units behind their slot along their
				// own forward axis and are flagged as warping in.
				if(CombatState.isCombatTutorial && ship.isTeam()) {
					ship.isWarpingIn = true;
					ship.go.transform.position += ship.go.transform.forward*-30f;
				} else {
					ship.isWarpingIn = false;
				}
			}
		}
	}
	
	public void SetState(string state) {
		game_state = state;
	}
	
	public string GetState() {
		return game_state;
	}
	


	/// <summary>
	/// Shows the attacker's indicator, waits until duration seconds of frame time have passed (0.8
	/// by default), then hides the indicator for the attacker's side. A null attacker or target
	/// ends the coroutine without drawing anything.
	/// </summary>
	IEnumerator AnimateAttackIndicatorCoroutine (ShipCombat c, ShipCombat t, float duration = 0.8f)
	{
		if(c == null || t == null )
			yield break;
		
		AnimateAttackIndicator(c,t);
		
		float elapsedTime = 0f;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		ShowAttackIndicator(false,c.isTeam());
	}
	
	/// <summary>
	/// Both indicators, one for allies and one for enemies, are created once on first use and
	/// cached in fields along with their line renderers, then reused for every later attack. When a
	/// ship targets itself, its side's indicator is hidden and nothing is drawn.
	/// </summary>
	void AnimateAttackIndicator (ShipCombat c, ShipCombat t) {
		if (c == null || t == null)
			return;
		
		if (c == t) {
			ShowAttackIndicator(false,c.isTeam());
			return;
		}
		Vector3 attackerPosition = c.originPosition;
		Vector3 enemyPosition = t.originPosition;
		
		int numVertex = 20;
		if (attackIndicator == null) {
			attackIndicator= Instantiate(Resources.Load("GUI/AttackIndicatorAlly", typeof(GameObject)), attackerPosition, c.go.transform.rotation) as GameObject;
			lr = attackIndicator.GetComponentInChildren<LineRenderer>();
			if(lr!=null){
				lr.SetVertexCount(numVertex);
			}
			attackIndicator.SetActive(false);
		}

		if (attackIndicatorEnemy == null) {
			attackIndicatorEnemy= Instantiate(Resources.Load("GUI/AttackIndicator", typeof(GameObject)), attackerPosition, c.go.transform.rotation) as GameObject;
			lrEnemy = attackIndicatorEnemy.GetComponentInChildren<LineRenderer>();
			if(lrEnemy!=null){
				lrEnemy.SetVertexCount(numVertex);
			}
			attackIndicatorEnemy.SetActive(false);
		}

		// A non-team attacker gets the enemy indicator; team attackers get the ally one.
		GameObject activeIndicator = !c.isTeam() ? attackIndicatorEnemy : attackIndicator;
		LineRenderer activeLineRenderer = !c.isTeam() ? lrEnemy : lr;
		
		if (!activeIndicator.activeInHierarchy) {
			activeIndicator.SetActive(true);
		}
		
		// Any running iTween on the indicator is stopped so it cannot fight the new position.
		iTween.Stop(activeIndicator);
		activeIndicator.transform.position = attackerPosition;
		
		Vector3 direction = enemyPosition - attackerPosition;
		float distance = direction.magnitude;
		// Because the indicator was just placed at the attacker, this is the midpoint between the
		// two ships. It is then raised 3 units to act as the arc's control point.
		Vector3 midPosition = activeIndicator.transform.position + direction.normalized * (distance * 0.5f);
		midPosition = midPosition + new Vector3(0, 3f, 0);
		
		
		//Make sure attackIndicator has line renderer component
		if (activeLineRenderer != null) {
			for(int i = 0; i < numVertex; i ++) {
				// Over 20 vertices the ratio runs from 0 at i=0 to 1 at i=19, so the line starts
				// exactly at the attacker and ends exactly at the target.
				float ratio = (float)i / (float)(numVertex-1);
				
				// Quadratic Bezier from attacker to target through the raised control point. At
				// ratio 0.5 the point is 0.25·A + 0.5·M + 0.25·E, which sits 1.5 units above the
				// straight-line midpoint, so the arc peaks at half the control offset.
				Vector3 pointPos = (1 - ratio) * (1 - ratio) * attackerPosition + 2 * (1 - ratio) * ratio * midPosition + ratio * ratio * enemyPosition;
				
				activeLineRenderer.SetPosition(i, pointPos);
			}
		}
	}

	
	/// <summary>
	/// The indicators exist only after the first AnimateAttackIndicator call, so a null check is
	/// needed before toggling.
	/// </summary>
	void ShowAttackIndicator(bool flag, bool isTeam = true ) {
		GameObject activeIndicator = !isTeam ? attackIndicatorEnemy : attackIndicator;
		if (activeIndicator != null) {
			activeIndicator.SetActive(flag);
		}
	}	
	
	/// <summary>
	/// Gives the ship a fresh activatable skill for its special. The special's id defaults to 0
	/// when the ship has none. Cast and cooldown times come from the two lookup tables when the id
	/// is present; otherwise the skill's own defaults stay. The current cooldown is reset to 0.
	/// </summary>
	void InitShipSpecial (ShipCombat c) {

		if (c == null || c.ship == null) {
			return;
		}
		int shipSpecialId = 0;
		
		if (c.ship.special != null) {
			shipSpecialId = c.ship.special.id;
			c.ShipSpecialName = c.ship.special.translatedName ();
			c.ShipSpecialIconName = c.ship.special.iconName;
		} else {
			Utils.DebugLog (" -- This ship does not have a special");
		}

		//SHIP SKILLS
		c.ulti1 = new CombatActivatableSkill ();
		if(HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.ContainsKey(shipSpecialId))
			c.ulti1.baseCastTime = HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME[shipSpecialId];
		if(HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.ContainsKey(shipSpecialId))
			c.ulti1.baseCooldownTime = HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME[shipSpecialId];
		
		c.ulti1.currentCooldownTime = 0f;
	}

	/// <summary>
	/// Waits whole frames until the summed Time.deltaTime reaches waitFor. With 0 the loop never
	/// runs and the coroutine finishes without yielding.
	/// </summary>
	public IEnumerator DelayCoroutine(float waitFor = 0f) {
		float elapsedTime = 0f;
		while(elapsedTime < waitFor) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Adds at most one serial group to seq: the shield number in white with a SHIELD label, then
	/// the hull number in the default red. Each popup waits delay after it spawns, so the two
	/// appear delay seconds apart. A value of exactly 0 is skipped, so when both are 0 nothing is
	/// added. "N0" inserts the culture's group separator, for example 12345 becomes "12,345" in an
	/// English culture.
	/// </summary>
	void CreatePopupTextShieldAndHull(Svelto.Tasks.TaskCollection seq, ShipCombat c, int shieldDmg, int shipDmg, float delay = 0.4f)
	{
		var popupTaskCollection = new Svelto.Tasks.SerialTaskCollection();
		var shieldLabelText = LocalizationPackage.Language.Get("SHIELD_TOUPPER","Game Terms","SHIELD");
		if (shieldDmg != 0) {
			popupTaskCollection.Add(CreatePopupTextCouroutine(c, shieldDmg.ToString("N0"), delay, PopupTextColorWhite, PopupTextColorWhite, shieldLabelText));
		}
		if (shipDmg != 0) {
			popupTaskCollection.Add(CreatePopupTextCouroutine(c, shipDmg.ToString("N0"), delay));
		}
		if(popupTaskCollection.registeredTasks > 0)
		{
			seq.Add(popupTaskCollection);
		}
	}

	/// <summary>
	/// Null colors fall back to the red top/bottom pair. The text is spawned at once and then delay
	/// seconds pass, which is what staggers popups inside a serial collection. A delay of 0 ends
	/// right after spawning.
	/// </summary>
	public IEnumerator CreatePopupTextCouroutine(ShipCombat c, string dmg, float delay = 0f, Color32? topColor = null, Color32? bottomColor = null, string extraInfo = "")
	{
		topColor = (topColor == null) ? PopupTextColorRedTop : topColor;
		bottomColor = (bottomColor == null) ? PopupTextColorRedBottom : bottomColor;

		CreatePopupText(dmg, c.go, topColor.Value, bottomColor.Value, extraInfo);
		
		if(delay == 0f) {
			yield break;
		}
		float elapsedTime = 0f;
		while(elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Takes a label from the popup pool and parents it under popupTextPanel. The label is placed
	/// at the target's screen-space position and then scaled, moved and faded by three coroutines.
	/// If the pool or the label's script is missing, the method returns with no popup shown.
	/// </summary>
	void CreatePopupText(string msg, GameObject go, Color32 topColor, Color32 bottomColor, string extraInfo = "") {
		PoolManager.ObjectPool PopupTextPool = PoolManager.Pool["PopupTextUnityUI"];
		if (PopupTextPool == null)
			return;
		
		GameObject labelPrefab = PopupTextPool.Spawn(true);
		
		PopupTextUnityScript popupTextScript = labelPrefab.GetComponent<PopupTextUnityScript>();
		if (popupTextScript == null)
			return;
		
		Text popupMainLabel = popupTextScript.popupMainLabel;
		Text popupExtraLabel = popupTextScript.popupExtraLabel;
		
		labelPrefab.transform.SetParent(popupTextPanel.transform);

		popupMainLabel.text = msg;
		
		if (popupTextScript.popupMainLabelGradient != null) {
			popupTextScript.popupMainLabel.color = topColor;
		}
		
		// The extra label is hidden when extraInfo is empty, so a recycled label doesn't show text
		// from its previous use.
		if (extraInfo != string.Empty) {
			popupExtraLabel.text = extraInfo;
			if(popupTextScript.popupExtraLabelGradient != null) {
				popupTextScript.popupExtraLabel.color = topColor;
			}
			popupExtraLabel.gameObject.SetActive(true);
		}else {
			popupExtraLabel.gameObject.SetActive(false);
		}

		labelPrefab.transform.position = Camera.main.WorldToScreenPoint (go.transform.position);
		
		// Timeline for secondsToDie 1.5: the scale pop runs 0 to 0.3s, the move runs 0.15s to
		// 1.45s and the fade runs 0.5s to 1.5s. The label returns to the pool 4.5s after spawning.
		float secondsToDie = 1.5f;
		
		StartCoroutine(PopupTextScale(labelPrefab));
		StartCoroutine(PopupTextMove(labelPrefab, 0.15f, (secondsToDie - 0.2f)));
		StartCoroutine(PopupTextFadeOut(labelPrefab, 0.5f, (secondsToDie - 0.5f)));
		
		// The timer's subscription isn't stored, so the despawn always fires after 4.5 seconds
		// even if the popup is no longer needed.
		UniRx.Observable
			.Timer(TimeSpan.FromSeconds(secondsToDie + 3))
				.Subscribe(x => {
					PopupTextPool.Despawn(labelPrefab);
				});
	}
	

	/// <summary>
	/// Alpha is reset to 1 first so a label recycled from the pool starts opaque. It then waits
	/// delay seconds and lerps alpha from 1 toward 0 over duration.
	/// </summary>
	IEnumerator PopupTextFadeOut(GameObject labelPrefab, float delay, float duration) {
		if (labelPrefab == null)
			yield break; 

		float elapsedTime = 0f;
		
		PopupTextUnityScript script = labelPrefab.GetComponent<PopupTextUnityScript>();
		if (script == null)
			yield break;

		script.popupCanvasGroup.alpha = 1f;
		
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}		
		elapsedTime = 0f;
		while (elapsedTime < duration) {
			script.popupCanvasGroup.alpha = Mathf.Lerp(1f, 0f, (elapsedTime / duration));
			elapsedTime += Time.deltaTime;
			yield return null;
		}		
	}

	/// <summary>
	/// The start position is read after the delay, so the move begins wherever the label is at that
	/// moment. It then lerps toward the script's tweenTargetPosition over duration.
	/// </summary>
	IEnumerator PopupTextMove(GameObject labelPrefab, float delay, float duration) {
		if (labelPrefab == null)
			yield break;

		float elapsedTime = 0;
		
		PopupTextUnityScript script = labelPrefab.GetComponent<PopupTextUnityScript>();
		if (script == null)
			yield break;

		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}		
		
		elapsedTime = 0;
		Vector3 startPos = labelPrefab.transform.position;
		Vector3 endPos = script.tweenTargetPosition.transform.position;
		
		while (elapsedTime < duration) {
			labelPrefab.transform.position = Vector3.Lerp(startPos, endPos, (elapsedTime / duration));
			
			elapsedTime += Time.deltaTime;
			yield return null;
		}		
	}

	/// <summary>
	/// Pops the label from 0.8 to 1.5 scale over 0.15 seconds, waits that long in frame time, then
	/// shrinks it back to 1 over another 0.15 seconds.
	/// </summary>
	IEnumerator PopupTextScale(GameObject labelPrefab) {
		if (labelPrefab == null)
			yield break;
		
		float elapsedTime = 0f;
		float duration = 0.15f;
			
		labelPrefab.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		labelPrefab.transform.scaleTo(duration, new Vector3(1.5f, 1.5f, 1.5f), false);

		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		labelPrefab.transform.scaleTo(0.15f, new Vector3(1f, 1f, 1f), false);
	}

	

	

	/// <summary>
	/// Routes the acting ship's special to its handler by special id. Ids 90, 147 and 150 share the
	/// emergency repair handler, and any id not listed does nothing. A missing sequence, ship or
	/// special returns before the lookup.
	/// </summary>
	void ProcessShipSpecial(ActionSeqData seqData)
	{
        if (seqData == null || seqData.activeShip == null || seqData.activeShip.ship.special == null)
            return;

        int shipSpecialId = seqData.activeShip.ship.special.id;

        switch (shipSpecialId)
        {
            case 93:
                ProcessFullAuto(seqData);
                break;
            case 120:
                ProcessBarrierRush(seqData);
                break;
            case 87:
                ProcessRubyRayAttack(seqData);
                break;
            case 88:
                ProcessInfernoBombAttack(seqData);
                break;
            case 89:
                ProcessJuggernautRam(seqData);
                break;
            case 91:
                ProcessRocketTyphoon(seqData);
                break;
            case 92:
                ProcessBroadsideBarrage(seqData);
                break;
            case 94:
                ProcessMegaton(seqData);
                break;
            case 112:
                ProcessBulletTime(seqData);
                break;
            case 113:
                ProcessHammerTime(seqData);
                break;
            case 114:
                ProcessEMPShockwave(seqData);
                break;
            case 115:
                ProcessStinger(seqData);
                break;
            case 119:   
                ProcessDarkMatterCannon(seqData);
                break;
            case 132:
                ProcessSuperMassCannonAttack(seqData);
                break;
            case 133:
                ProcessShieldOvercharge(seqData);
                break;
            case 139:
                ProcessAbduct(seqData);
                break;
            case 90:
            case 147:
            case 150:
                ProcessEmergencyRepair(seqData);
                break;
            case 148:
                ProcessDefensiveMatrix(seqData);
                break;
            case 149:
                ProcessFireballCannon(seqData);
                break;
            case 152: //Energy Barrage 152
                ProcessEnergyBarrage(seqData);
                break;
            case 153: //Time On Target 153
                ProcessTimeOnTarget(seqData);
                break;
            case 185: //Meteor Drive 185
                processMeteorDrive(seqData);
                break;
            case 186: //Lightning Storm 186
                ProcessLightningStorm(seqData);
                break;
            case 187: //Bombing Run 187
                ProcessBombingRun(seqData);
                break;
            case 189: //Devastator Cannons 189
                ProcessDevastatorCannons(seqData);
                break;
            case 190: //Ray Storm 190
                ProcessRayStorm(seqData);
                break;
            case 191: //Spectral Cannon 191
                ProcessSpectralCannon(seqData);
                break;
            default:
                break;
        }
	}
}
