/*
 * Builds the animated sequences for five ship specials: Barrier Rush, Broadside Barrage, Energy
 * Barrage, Devastator Cannons and Ray Storm. Each Process method first picks targets, either one
 * ship or the first valid ship in each row of the opposing 3x3 formation grid. It then changes
 * shields and hulls on the ship objects straight away. Finally it queues coroutines into the
 * ActionSeqData's start-turn, action and post-action collections, so the visuals replay numbers
 * that are already applied. ParallelTaskCollection groups run their tasks together and
 * SerialTaskCollection groups run them one after another. The Hardcoded coroutines spawn effect
 * prefabs and sounds at offsets from the ships' transforms. Each Process method that gets past its
 * guards registers ResetAllShipPositions and ResetCameraPosition on the action sequence's
 * onComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Svelto.Tasks;
using UnityEngine;
using static Utils;

public partial class Combat2 : MonoBehaviour
{
    /// <summary>
    /// Barrier Rush: refills the caster's shield, then deals damage equal to the caster's max
    /// shield to both the caster and one target. Shield and hull changes happen on the ship objects
    /// while this method runs. The queued rocket, camera, popup and bar tasks only show those
    /// changes later.
    /// </summary>
    void ProcessBarrierRush(ActionSeqData seqData)
    {
        // A missing sequence or caster returns before anything is queued or changed.
        if (seqData == null || seqData.activeShip == null)
        {
            return;
        }

        ShipCombat active = seqData.activeShip;

        //Confirm if we have target first, or else we won't know what to aim at
        ShipCombat target = null;

		// The caster's current target is kept while it is still valid; otherwise GetSingleTarget
		// supplies one. With no result the method returns before any healing or damage, so the
		// special changes no state.
		if (IsValidTarget(active.target))
		{
			target = active.target;
		}
		else
		{
			target = GetSingleTarget(active);
		}

		if (target == null)
		{
			return;
		}

        // mainParallelTasks gathers the caster-side visuals that play together. mainSerialTasks
        // later holds the hit-side group so it can be appended after them.
        ParallelTaskCollection mainParallelTasks = new ParallelTaskCollection();
        SerialTaskCollection mainSerialTasks = new SerialTaskCollection();

        //regenerate shield first to 100%
        float oldShieldHp;
        // Ships with shieldHpMax 0 skip both the refill and its shield-bar animation.
        if (active.shieldHpMax != 0)
        {
            oldShieldHp = active.shieldHp;
            float newPerctgPower;
            newPerctgPower = 100; //100% -> Set to max shield
            // newPerctgPower is a percentage, so shieldHpMax * 100 / 100 requests a heal of the
            // full maximum; for example, a max of 400 requests 400.
            active.HealShield(active.shieldHpMax * newPerctgPower / 100, false);
            float actual_hp_healed = oldShieldHp - active.shieldHp; //take the difference for the actual hp healed
            // The shield-bar task joins the caster-side parallel group, so the refill plays
            // alongside the caster camera shot and the rockets.
            mainParallelTasks.Add(UpdateShieldBar(active, actual_hp_healed, "combat/ship_specials/sfx_shield_charge"));
        }

        // Add attack indicator
        seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(active, target, 0.8f));
        // Team ships use +1 and other ships -1. This mirrors the sideways offset below, so the
        // target is placed on the matching side for either side.
        int directionModifier = active.isTeam() ? 1 : -1;
        // This runs when the start-turn collection completes, which HardcodedBarrierRushFire
        // triggers from inside the action phase. The staging is therefore applied after the
        // rockets have been spawned.
        seqData.GetSeqStartTurn().onComplete += delegate
        {
            active.go.transform.position += new Vector3(0, 50, 0);
            // The target is placed relative to the caster's already lifted position, so it shares
            // the 50-unit height. It ends up 6 units ahead of the caster and 3 to the side; with
            // directionModifier -1 the side offset points to the caster's left.
            target.go.transform.position = active.go.transform.position + active.go.transform.forward * 6f + active.go.transform.right * 3f * directionModifier;
        };

        CameraSequence mainCameraSeq = new CameraSequence();
        mainCameraSeq.cameraStartPosition = new Vector3(1.7f, 0.3f, 2f);
        mainCameraSeq.cameraLookAtPosition = new Vector3(0f, 0f, .5f);
        mainCameraSeq.alwaysLookAt = true;
        mainCameraSeq.isUsingPath = false;
        mainCameraSeq.cameraEndPosition = new Vector3(0.8f, 0.3f, -4.3f);
        mainCameraSeq.duration = 1.8f;
        mainCameraSeq.minDuration = 1.8f;
        mainParallelTasks.Add(PlayCameraSequence(active, mainCameraSeq));
        // Besides spawning rockets, this task starts the start-turn collection itself. The attack
        // indicator and the repositioning above are therefore triggered from within the action
        // phase.
        mainParallelTasks.Add(HardcodedBarrierRushFire(active, target, seqData));



        //Generic (projectile and status effect)
        mainParallelTasks.Add(DisplayDamageInfoCoroutine(active.ShipSpecialName, active.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        /// Battering Rush 
        // Inflict damage equal to the caster's max shield to both the caster and the target.
        int damageType = (int)Weapon.DamageType.Energy;
		// Both receivers take the caster's max shield as Energy damage; for example, shieldHpMax
		// 400 gives dmg 400. If shieldHpMax is 0 then dmg is 0, and a receiver with no shield gets
		// dmgAfterShield 0 and skips the hull step.
		float dmg = active.shieldHpMax * 1f;
        float dmgAfterShield;
        int shieldHp_taken;
        int hull_taken;
        int oldShield;

        /////////// PLAYER 1 RECEIVER /////////////////
        dmgAfterShield = 0f;
        // The counters start at 0 so a receiver whose damage is fully absorbed, or who has no
        // shield, reports 0 for the part it did not lose.
        shieldHp_taken = 0;
        hull_taken = 0;
        // oldShield is truncated before CalculateDmgAfterShield runs. The shield loss is measured
        // as the drop in shieldHp across that call; for example, 400 before and 150 after gives
        // shieldHp_taken 250.
        oldShield = (int)active.shieldHp;

        if (active.shieldHp > 0f)
        {
            // The caster's own shield, just refilled, is drained first. CalculateDmgAfterShield
            // returns the part that carries on to the hull.
            dmgAfterShield = CombatUtil.CalculateDmgAfterShield(dmg, damageType, active);
            shieldHp_taken = oldShield - (int)active.shieldHp;
        }
        else
        {
            // With no shield left the whole dmg reaches the hull step, and shieldHp_taken stays 0.
            dmgAfterShield = dmg;
        }

        if (dmgAfterShield != 0)
        {
            // The caster is passed as both attacker and defender for the self-damage. Unlike the
            // other specials here, no minimum of 1 is forced; hull loss is whatever toNearestInt
            // yields.
            dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, active, active);
            hull_taken = CombatUtil.toNearestInt(dmgAfterShield);
            // receiveDamage changes hp now. That is why the hp check below can already decide on
            // the explosion while the bars are still waiting to animate.
            active.receiveDamage(hull_taken);
        }

        // The caster's reaction waits 0.8 s, then shows the popups, the shield bar and the hp bar
        // in turn. The whole chain goes into the post-action collection.
        SerialTaskCollection p1Serial = new SerialTaskCollection();
        p1Serial.Add(DelayCoroutine(0.8f));
        CreatePopupTextShieldAndHull(p1Serial, active, shieldHp_taken, hull_taken);
        p1Serial.Add(UpdateShieldBar(active, shieldHp_taken, string.Empty));
        p1Serial.Add(UpdateHPBar(active, hull_taken));

        // The explosion flag is set while planning, before ExplodeShip has been queued or played.
        if (active.hp <= 0f)
        {
            active.IsScheduledToExplode = true;
            p1Serial.Add(ExplodeShip(active));
        }

        seqData.GetSeqPostAction().Add(p1Serial);

        /////////// PLAYER 2 RECEIVER /////////////////
        /////// Reset vars
        dmgAfterShield = 0f;
        // The same locals are reused for the target, so each counter is reset and oldShield now
        // reads the target's shield.
        shieldHp_taken = 0;
        hull_taken = 0;
        oldShield = (int)target.shieldHp;

        if (target.shieldHp > 0f)
        {
            // The target's shield drains the same way, measured by the same before-and-after
            // difference.
            dmgAfterShield = CombatUtil.CalculateDmgAfterShield(dmg, damageType, target);
            shieldHp_taken = oldShield - (int)target.shieldHp;
        }
        else
        {
            dmgAfterShield = dmg;
        }

        if (dmgAfterShield != 0)
        {
            // Here the caster is the attacker and the target the defender.
            dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, damageType, active, target);
            hull_taken = CombatUtil.toNearestInt(dmgAfterShield);
            target.receiveDamage(hull_taken);
        }

        // This mirrors the caster chain and is appended to the post-action collection after it, so
        // the caster's bars and popups come first.
        SerialTaskCollection p2Serial = new SerialTaskCollection();
        p2Serial.Add(DelayCoroutine(0.8f));
        CreatePopupTextShieldAndHull(p2Serial, target, shieldHp_taken, hull_taken);
        p2Serial.Add(UpdateShieldBar(target, shieldHp_taken, string.Empty));
        p2Serial.Add(UpdateHPBar(target, hull_taken));

        if (target.hp <= 0f)
        {
            target.IsScheduledToExplode = true;
            p2Serial.Add(ExplodeShip(target));
        }

        seqData.GetSeqPostAction().Add(p2Serial);


        // hitTargetParallel runs the target explosions, the white fade, and the readout plus
        // target camera shot together.
        ParallelTaskCollection hitTargetParallel = new ParallelTaskCollection();
        SerialTaskCollection hitTargetSerial = new SerialTaskCollection();

        //Add camera angle for hit target
        CameraSequence targetCameraSeq = new CameraSequence();
        targetCameraSeq.cameraStartPosition = new Vector3(-1.4f, 0.6f, 0.9f);
        targetCameraSeq.cameraLookAtPosition = new Vector3(3.7f, -1.8f, 0f);
        targetCameraSeq.alwaysLookAt = true;
        targetCameraSeq.isUsingPath = false;
        targetCameraSeq.cameraEndPosition = new Vector3(-1.1f, 0.6f, -0.4f);
        targetCameraSeq.duration = 3f;
        targetCameraSeq.minDuration = 1f;

        // Add damage display to value
        Color32 effecColor = GetDamageEffectivenessColor(damageType, target);
        // The shared locals now hold the target's values. The readout shows the target's shield
        // loss plus its post-CalculateDmg damage truncated to int; for example, 250 and 149.6 show
        // 399.
        hitTargetSerial.Add(UpdateDisplayDamageCoroutine(0, (shieldHp_taken + (int)dmgAfterShield), string.Empty, effecColor, effecColor));
        hitTargetSerial.Add(PlayCameraSequence(target, targetCameraSeq));

        //Projectile
        hitTargetParallel.Add(HardcodedBarrierRushFireHit(active, target));

        //Generic (projectile and status effect)
        hitTargetParallel.Add(FadeToWhite(1.2f));

        //Add it here:
        hitTargetParallel.Add(hitTargetSerial);

        //Add it to action
        mainSerialTasks.Add(hitTargetParallel);

        //Add it to action
        seqData.GetSeqAction().Add(mainParallelTasks);
        // The hit-side group follows the caster-side group in the action collection, and a 1 s
        // delay is appended after both.
        seqData.GetSeqAction().Add(mainSerialTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        // These resets are registered on the action collection's onComplete, not on the
        // post-action one.
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Hardcoded Barrier Rush fire to simulate missiles from Lexington fire tubes
    /// </summary>
    /// <param name="c">Caster</param>
    /// <param name="t">Target</param>
    /// <param name="seqData">Sequence Action.</param>
    IEnumerator HardcodedBarrierRushFire(ShipCombat c, ShipCombat t, ActionSeqData seqData)
    {
        // The rocket sound plays once. Three rocket effects are then spawned 2 units ahead of the
        // caster, stepping 1.0, 1.5 and 2.0 units to its right.
        string sfx_name = "combat/ship_specials/sfx_rocket";
        string projectilePath = "Prefabs/battle/weapons/fx_Rocket1";
        AudioManager.current.play_sfx(sfx_name, false);

        GameObject fxObject = CombatUIUtil.current.GetFxObject(projectilePath,
                                                               c.go.transform.position + c.go.transform.forward * 2f + c.go.transform.right * 1.0f + c.go.transform.up * 0.5f,
                                                               c.go.transform.rotation,
                                                               3f);
        // Each effect is active for only one 0.01 s wait and is deactivated before the next one is
        // spawned, so the three appear one after another.
        fxObject.SetActive(true);
        yield return new WaitForSeconds(0.01f);
        fxObject.SetActive(false);

        GameObject fxObject1 = CombatUIUtil.current.GetFxObject(projectilePath,
                                                                c.go.transform.position + c.go.transform.forward * 2f + c.go.transform.right * 1.5f + c.go.transform.up * 0.1f,
                                                                c.go.transform.rotation,
                                                                3f);
        fxObject1.SetActive(true);
        yield return new WaitForSeconds(0.01f);
        fxObject1.SetActive(false);

        GameObject fxObject2 = CombatUIUtil.current.GetFxObject(projectilePath,
                                                                c.go.transform.position + c.go.transform.forward * 2f + c.go.transform.right * 2.0f,
                                                                c.go.transform.rotation,
                                                                3f);
        fxObject2.SetActive(true);
        yield return new WaitForSeconds(0.01f);
        fxObject2.SetActive(false);

        float targetHitTime = 2.5f;
        // Starting the start-turn collection here runs the attack indicator and then, on its
        // completion, the lift and target placement set up in ProcessBarrierRush. The 2.5 s wait
        // keeps this task running inside its parallel group.
        StartCoroutine(seqData.GetSeqStartTurn());
        yield return new WaitForSeconds(targetHitTime);
    }

    /// <summary>
    /// Hardcoded Barrier Rush explosions on the target
    /// </summary>
    /// <param name="c">Caster</param>
    /// <param name="t">Target</param>
    IEnumerator HardcodedBarrierRushFireHit(ShipCombat c, ShipCombat t)
    {
        // Three explosions spawn 0.15 s apart. The first sits 0.1 along the caster's forward and
        // one unit along the target's right. The second sits 0.5 back along the caster's forward
        // and half a unit right. The last sits at the target's centre. The caster supplies only
        // the forward direction.
        string sfxExplosion = "combat/ship_specials/sfx_rocket_explosion";
        string prefabExplosion = "Prefabs/battle/weapons/fx_Explosion3";
        AudioManager.current.play_sfx(sfxExplosion, false);
        CombatUIUtil.current.GetFxObject(prefabExplosion, t.go.transform.position + c.go.transform.forward * 0.1f + t.go.transform.right, t.go.transform.rotation, 5f).SetActive(true);

        yield return new WaitForSeconds(0.15f);

        CombatUIUtil.current.GetFxObject(prefabExplosion, t.go.transform.position + c.go.transform.forward * -0.5f + t.go.transform.right * 0.5f, t.go.transform.rotation, 5f).SetActive(true);

        yield return new WaitForSeconds(0.15f);

        CombatUIUtil.current.GetFxObject(prefabExplosion, t.go.transform.position, t.go.transform.rotation, 5f).SetActive(true);
    }

    /// <summary>
    /// Broadside Barrage picks the first valid ship in each row of the opposing grid and deals 150%
    /// of the caster's Physical weapon total to each one. It queues turret, cannon, camera and
    /// per-target hit animations. As in Barrier Rush, damage is applied while planning.
    /// </summary>
    void ProcessBroadsideBarrage(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null)
        {
            return;
        }

        ShipCombat active = seqData.activeShip;
        ShipCombat target = null;
        bool isTeam = active.isTeam();
        ShipCombat[,] arrship;

        List<ShipCombat> targets = new List<ShipCombat>();

        // Team ships attack the right grid and other ships the left grid.
        if (isTeam)
        {
            arrship = rightFormationGrid;
        }
        else
        {
            arrship = leftFormationGrid;
        }

        // The grid is indexed [col, row]. For each of the 3 rows, columns are scanned from 0 and
        // the first valid ship is taken, so there are at most 3 targets. For example, a row with
        // column 0 empty and column 1 valid yields its column-1 ship.
        for(int row = 0; row < 3; row++)
        {
            for(int col = 0; col < 3; col++)
            {
                target = arrship[col, row];
                if(IsValidTarget(target))
                {
                    targets.Add(target);
                    break;
                }
            }
        }

        // When no row has a valid ship, the method returns before queuing anything.
        if (targets.Count == 0)
        {
            return;
        }

        /// Broadside Barrage
        /// Fire main cannons to inflict 150% Physical Damage to the first valid Ship in each row of the enemy formation.
        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(active, true));

        ParallelTaskCollection mainParallelTasks = new ParallelTaskCollection();
        SerialTaskCollection mainSerialTasks = new SerialTaskCollection();

        // The turret directions come from the ShipPrefabScript on the ship's model, and no further
        // tasks are built without it.
        ShipPrefabScript script_shipfab = active.go.GetComponentInChildren<ShipPrefabScript>();
        if (script_shipfab == null)
        {
            return;
        }

        Vector3 tur_dir = Vector3.zero;
        SerialTaskCollection animateSerial = new SerialTaskCollection();
        ParallelTaskCollection animateParallel = new ParallelTaskCollection();

        // Team ships aim diagonally right and others diagonally left, matching the grid chosen
        // above.
        if (isTeam)
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalRight;
        }
        else
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalLeft;
        }

        // Two volleys start together once AnimateShipTurrets finishes, because animateSerial runs
        // the turret animation before animateParallel.
        animateParallel.Add(GenerateSpecialCannonFire(active, Weapon.DamageType.Physical, tur_dir, 2, 2f, 0.3f, 0.1f, "fx_CannonFire1", "fx_CannonProjectile", "sfx_cannonfire3"));
        animateParallel.Add(GenerateSpecialCannonFire(active, Weapon.DamageType.Energy, tur_dir, 1, 2f, 0.3f, 0.15f, "fx_CannonFire2", "fx_CannonProjectile2", "sfx_cannonfire2"));

        animateSerial.Add(AnimateShipTurrets(active, tur_dir, true, true));
        animateSerial.Add(animateParallel);

        mainParallelTasks.Add(animateSerial);

        CameraSequence mainCameraSeq = new CameraSequence();
        mainCameraSeq.cameraStartPosition = new Vector3(1f, 0.4f, 2f);
        mainCameraSeq.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
        mainCameraSeq.alwaysLookAt = false;
        mainCameraSeq.isUsingPath = false;
        mainCameraSeq.cameraEndPosition = new Vector3(1f, 0.4f, 1f);
        mainCameraSeq.duration = 5f;
        mainCameraSeq.minDuration = 3f;

        mainParallelTasks.Add(PlayCameraSequence(active, mainCameraSeq));

        //Generic
        mainParallelTasks.Add(DisplayDamageInfoCoroutine(active.ShipSpecialName, active.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        // These JSON strings are parsed once into two Weapon definitions. The same pair is reused
        // for every target's projectile animation through GenerateWeaponFireDef.
        string param1 = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire1\",\"PrefabWeapon\":\"fx_CannonProjectile\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
        string param2 = "{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire2\",\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
        JSONNode param1JSON = JSON.Parse(param1);
        JSONNode param2JSON = JSON.Parse(param2);
        Weapon weaponDef1 = new Weapon();
        weaponDef1.init(param1JSON);

        Weapon weaponDef2 = new Weapon();
        weaponDef2.init(param2JSON);

        int dmgType = (int)Weapon.DamageType.Physical;
        // 150% of the Physical weapon total; for example, a total of 200 gives 300. Each target
        // receives this full amount on its own; it is not split between targets.
        float totalDmg = CombatUtil.GetTotalWeaponDamage(active, dmgType) * 1.5f;

        //Calculate with type
        float dmgAfterShield = 0;
        int shieldHptaken = 0;
        int oldShield = 0;

        // dmgAfterShield is assigned on both branches in every pass, so no value carries over from
        // the previous target. shieldHptaken is reset explicitly.
        for (int i = 0; i < targets.Count; i++)
        {
            target = targets[i];

            if (target == null)
            {
                continue;
            }

            // Each target gets its own positioning task, appended to the action collection before
            // the main groups that are added after the loop.
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

            /////////// RECEIVER /////////////////
            /////// Reset vars
            shieldHptaken = 0;
            oldShield = (int)target.shieldHp;

            if (target.shieldHp > 0f)
            {
                // shieldHptaken is the drop in the truncated shield across this call; for example,
                // 120 before and 0 after gives 120.
                dmgAfterShield = CombatUtil.CalculateDmgAfterShield(totalDmg, dmgType, target);
                shieldHptaken = oldShield - (int)target.shieldHp;
            }
            else
            {
                dmgAfterShield = totalDmg;
            }

            if (dmgAfterShield != 0)
            {
                dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, dmgType, active, target);
                // Hull damage is rounded up with a floor of 1 whenever anything passed the shield;
                // for example, 12.2 becomes 13 and 0.3 becomes 1. If CalculateDmgAfterShield
                // returns exactly 0, this block is skipped and the hull is untouched.
                dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
                target.receiveDamage((int)dmgAfterShield);
            }

            /// Animations for Being Hit
            ParallelTaskCollection hitTargetParallel = new ParallelTaskCollection();
            SerialTaskCollection hitTargetSerial = new SerialTaskCollection();

            // Add damage display to value
            Color32 effecColor = GetDamageEffectivenessColor(dmgType, target);
            // The readout shows shield loss plus rounded hull damage; for example, 120 + 13 = 133.
            hitTargetSerial.Add(UpdateDisplayDamageCoroutine(0, shieldHptaken + (int)dmgAfterShield, string.Empty, effecColor, effecColor));
            // Add animation for projectile to hit 1
            hitTargetSerial.Add(GenerateWeaponFireDef(active, target, weaponDef1, tur_dir, isTeam, true));
            // The two projectile definitions fire in sequence, the second only after the first
            // finishes.
            hitTargetSerial.Add(GenerateWeaponFireDef(active, target, weaponDef2, tur_dir, isTeam, true));

            // Add damage to shield and hull
            hitTargetSerial.Add(UpdateShieldBar(target, shieldHptaken, string.Empty));
            hitTargetSerial.Add(UpdateHPBar(target, (int)dmgAfterShield));

            // A surviving target gets a 0.5 s pause in place of ExplodeShip before the next
            // target's group starts.
            if (target.hp <= 0f)
            {
                target.IsScheduledToExplode = true;
                hitTargetSerial.Add(ExplodeShip(target));
            }
            else
            {
                hitTargetSerial.Add(DelayCoroutine(.5f));
            }

            // Add camera angle for hit target
            hitTargetParallel.Add(CameraOnReceiveDamage(target, isTeam ? false : true));
            hitTargetParallel.Add(hitTargetSerial);

            // Each target's group is appended to mainSerialTasks, so the targets are hit one after
            // another in row order.
            mainSerialTasks.Add(hitTargetParallel);

            // Popups go straight into the post-action collection rather than into the per-target
            // chain.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldHptaken, (int)dmgAfterShield);
        }


        //Add it to action
        seqData.GetSeqAction().Add(mainParallelTasks);
        seqData.GetSeqAction().Add(mainSerialTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Energy Barrage uses the same target selection and task layout as Broadside Barrage, with
    /// laser visuals. The damage uses the Energy weapon total times 1.5 and is resolved as Energy
    /// damage.
    /// </summary>
    void ProcessEnergyBarrage(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null)
        {
            return;
        }

        ShipCombat active = seqData.activeShip;
        ShipCombat target = null;
        bool isTeam = active.isTeam();
        ShipCombat[,] arrship;

        List<ShipCombat> targets = new List<ShipCombat>();

        if (isTeam)
        {
            arrship = rightFormationGrid;
        }
        else
        {
            arrship = leftFormationGrid;
        }

        // Same row-by-row scan as in the barrages: at most one ship per row, taken from the lowest
        // valid column.
        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                target = arrship[col, row];
                if (IsValidTarget(target))
                {
                    targets.Add(target);
                    break;
                }
            }
        }

        if (targets.Count == 0)
        {
            return;
        }

        /// Energy Refraction Barrage
        /// Fire side cannons to inflict 150% Energy Damage to the first valid Ship in each row of the enemy formation.
        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(active, true));

        ParallelTaskCollection mainParallelTasks = new ParallelTaskCollection();
        SerialTaskCollection mainSerialTasks = new SerialTaskCollection();

        ShipPrefabScript script_shipfab = active.go.GetComponentInChildren<ShipPrefabScript>();
        if (script_shipfab == null)
        {
            return;
        }

        Vector3 tur_dir = Vector3.zero;
        SerialTaskCollection animateSerial = new SerialTaskCollection();
        ParallelTaskCollection animateParallel = new ParallelTaskCollection();

        if (isTeam)
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalRight;
        }
        else
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalLeft;
        }

        // Both volleys use the laser projectile and laser sound, with the same parameters as the
        // cannon version.
        animateParallel.Add(GenerateSpecialCannonFire(active, Weapon.DamageType.Physical, tur_dir, 2, 2f, 0.3f, 0.1f, string.Empty, "fx_SingleRedLaser", "sfx_laser"));
        animateParallel.Add(GenerateSpecialCannonFire(active, Weapon.DamageType.Energy, tur_dir, 1, 2f, 0.3f, 0.15f, string.Empty, "fx_SingleRedLaser", "sfx_laser"));

        animateSerial.Add(AnimateShipTurrets(active, tur_dir, true, true));
        animateSerial.Add(animateParallel);

        mainParallelTasks.Add(animateSerial);

        CameraSequence mainCameraSeq = new CameraSequence();
        mainCameraSeq.cameraStartPosition = new Vector3(1f, 0.4f, 2f);
        mainCameraSeq.cameraLookAtPosition = new Vector3(0f, 0f, 1f);
        mainCameraSeq.alwaysLookAt = false;
        mainCameraSeq.isUsingPath = false;
        mainCameraSeq.cameraEndPosition = new Vector3(1f, 0.4f, 1f);
        mainCameraSeq.duration = 5f;
        mainCameraSeq.minDuration = 3f;

        mainParallelTasks.Add(PlayCameraSequence(active, mainCameraSeq));

        //Generic
        mainParallelTasks.Add(DisplayDamageInfoCoroutine(active.ShipSpecialName, active.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        string param1 = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"\",\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxExplosion\":\"\"}";
        string param2 = "{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"\",\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxExplosion\":\"\"}";
        // Parsed once here and shared by every target's GenerateWeaponFireDef calls.
        JSONNode param1JSON = JSON.Parse(param1);
        JSONNode param2JSON = JSON.Parse(param2);
        Weapon weaponDef1 = new Weapon();
        weaponDef1.init(param1JSON);

        Weapon weaponDef2 = new Weapon();
        weaponDef2.init(param2JSON);

        int dmgType = (int)Weapon.DamageType.Energy;
        // For example, an Energy weapon total of 160 gives 240 per target.
        float totalDmg = CombatUtil.GetTotalWeaponDamage(active, dmgType) * 1.5f;

        //Calculate with type
        float dmgAfterShield = 0;
        int shieldHptaken = 0;
        int oldShield = 0;

        for (int i = 0; i < targets.Count; i++)
        {
            target = targets[i];

            if (target == null)
            {
                continue;
            }

            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

            /////////// RECEIVER /////////////////
            /////// Reset vars
            shieldHptaken = 0;
            oldShield = (int)target.shieldHp;

            if (target.shieldHp > 0f)
            {
                // The drop in shieldHp across this call becomes shieldHptaken, as in the barrage
                // above.
                dmgAfterShield = CombatUtil.CalculateDmgAfterShield(totalDmg, dmgType, target);
                shieldHptaken = oldShield - (int)target.shieldHp;
            }
            else
            {
                dmgAfterShield = totalDmg;
            }

            if (dmgAfterShield != 0)
            {
                dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, dmgType, active, target);
                // Rounds up with a minimum of 1; for example, 7.01 becomes 8.
                dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
                target.receiveDamage((int)dmgAfterShield);
            }

            /// Animations for Being Hit
            ParallelTaskCollection hitTargetParallel = new ParallelTaskCollection();
            SerialTaskCollection hitTargetSerial = new SerialTaskCollection();

            // Add damage display to value
            Color32 effecColor = GetDamageEffectivenessColor(dmgType, target);
            hitTargetSerial.Add(UpdateDisplayDamageCoroutine(0, shieldHptaken + (int)dmgAfterShield, string.Empty, effecColor, effecColor));
            // Add animation for projectile to hit 1
            hitTargetSerial.Add(GenerateWeaponFireDef(active, target, weaponDef1, tur_dir, isTeam, true));
            hitTargetSerial.Add(GenerateWeaponFireDef(active, target, weaponDef2, tur_dir, isTeam, true));

            // Add damage to shield and hull
            hitTargetSerial.Add(UpdateShieldBar(target, shieldHptaken, string.Empty));
            hitTargetSerial.Add(UpdateHPBar(target, (int)dmgAfterShield));

            // hp was already reduced by receiveDamage, so this check decides between ExplodeShip
            // and the 0.5 s pause.
            if (target.hp <= 0f)
            {
                target.IsScheduledToExplode = true;
                hitTargetSerial.Add(ExplodeShip(target));
            }
            else
            {
                hitTargetSerial.Add(DelayCoroutine(.5f));
            }

            // Add camera angle for hit target
            hitTargetParallel.Add(CameraOnReceiveDamage(target, isTeam ? false : true));
            hitTargetParallel.Add(hitTargetSerial);

            mainSerialTasks.Add(hitTargetParallel);

            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldHptaken, (int)dmgAfterShield);
        }


        //Add it to action
        seqData.GetSeqAction().Add(mainParallelTasks);
        seqData.GetSeqAction().Add(mainSerialTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Devastator Cannons selects targets the same way. It fires a single cannon volley, passes
    /// false as the last turret flag, and uses HardcodedDevestatorCannonsHitTarget for each hit in
    /// place of projectile definitions.
    /// </summary>
    void ProcessDevastatorCannons(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null)
        {
            return;
        }

        ShipCombat active = seqData.activeShip;
        ShipCombat target = null;
        bool isTeam = active.isTeam();
        ShipCombat[,] arrship;

        List<ShipCombat> targets = new List<ShipCombat>();

        if (isTeam)
        {
            arrship = rightFormationGrid;
        }
        else
        {
            arrship = leftFormationGrid;
        }

        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                target = arrship[col, row];
                if (IsValidTarget(target))
                {
                    targets.Add(target);
                    break;
                }
            }
        }

        if (targets.Count == 0)
        {
            return;
        }

        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(active, true));

        ParallelTaskCollection mainParallelTasks = new ParallelTaskCollection();
        SerialTaskCollection mainSerialTasks = new SerialTaskCollection();

        ShipPrefabScript script_shipfab = active.go.GetComponentInChildren<ShipPrefabScript>();
        if (script_shipfab == null)
        {
            return;
        }

        Vector3 tur_dir = Vector3.zero;
        SerialTaskCollection animateSerial = new SerialTaskCollection();
        ParallelTaskCollection animateParallel = new ParallelTaskCollection();

        if (isTeam)
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalRight;
        }
        else
        {
            tur_dir = script_shipfab.TurretDirectionDiagonalLeft;
        }

        animateParallel.Add(GenerateSpecialCannonFire(active, Weapon.DamageType.Physical, tur_dir, 2, 2f, 0.1f, 0.1f, "fx_DevastatorCannonsFire", "fx_CannonProjectile", "sfx_cannonfire3"));

        // Only one volley follows the turret animation here, unlike the two-volley barrages.
        animateSerial.Add(AnimateShipTurrets(active, tur_dir, true, false));
        animateSerial.Add(animateParallel);

        mainParallelTasks.Add(animateSerial);

        CameraSequence mainCameraSeq = new CameraSequence();
        mainCameraSeq.cameraStartPosition = new Vector3(0.7f, 0.1f, 0.6f);
        mainCameraSeq.cameraLookAtPosition = new Vector3(0.1f, 0.2f, 0.2f);
        mainCameraSeq.alwaysLookAt = true;
        mainCameraSeq.isUsingPath = false;
        mainCameraSeq.cameraEndPosition = new Vector3(0.6f, 0.1f, 0.3f);
        mainCameraSeq.duration = 4f;
        mainCameraSeq.minDuration = 3.5f;

        mainParallelTasks.Add(PlayCameraSequence(active, mainCameraSeq));

        //Generic
        mainParallelTasks.Add(DisplayDamageInfoCoroutine(active.ShipSpecialName, active.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

        // The base comes from the Physical weapon total, but shield, hull and readout colour are
        // resolved as Explosive damage. For example, a physical total of 200 becomes 300 Explosive
        // damage.
        int dmgType = (int)Weapon.DamageType.Explosive;
        float totalDmg = CombatUtil.GetTotalWeaponDamage(active, (int)Weapon.DamageType.Physical) * 1.5f;

        //Calculate with type
        float dmgAfterShield = 0;
        int shieldHptaken = 0;
        int oldShield = 0;

        for (int i = 0; i < targets.Count; i++)
        {
            target = targets[i];

            if (target == null)
            {
                continue;
            }

            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

            /////////// RECEIVER /////////////////
            /////// Reset vars
            shieldHptaken = 0;
            oldShield = (int)target.shieldHp;

            if (target.shieldHp > 0f)
            {
                dmgAfterShield = CombatUtil.CalculateDmgAfterShield(totalDmg, dmgType, target);
                shieldHptaken = oldShield - (int)target.shieldHp;
            }
            else
            {
                dmgAfterShield = totalDmg;
            }

            if (dmgAfterShield != 0)
            {
                dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, dmgType, active, target);
                dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
                target.receiveDamage((int)dmgAfterShield);
            }

            /// Animations for Being Hit
            ParallelTaskCollection hitTargetParallel = new ParallelTaskCollection();
            SerialTaskCollection hitTargetSerial = new SerialTaskCollection();

            // Add damage display to value
            Color32 effecColor = GetDamageEffectivenessColor(dmgType, target);
            // The readout uses the Explosive colour and the rounded hull damage, then the hit
            // effect plays before the bars update.
            hitTargetSerial.Add(UpdateDisplayDamageCoroutine(0, shieldHptaken + (int)dmgAfterShield, string.Empty, effecColor, effecColor));
            // Add animation for hitting the ship
            hitTargetSerial.Add(HardcodedDevestatorCannonsHitTarget(target, seqData));

            // Add damage to shield and hull
            hitTargetSerial.Add(UpdateShieldBar(target, shieldHptaken, string.Empty));
            hitTargetSerial.Add(UpdateHPBar(target, (int)dmgAfterShield));

            if (target.hp <= 0f)
            {
                target.IsScheduledToExplode = true;
                hitTargetSerial.Add(ExplodeShip(target));
            }
            else
            {
                hitTargetSerial.Add(DelayCoroutine(.5f));
            }

            // Add camera angle for hit target
            hitTargetParallel.Add(CameraOnReceiveDamage(target, isTeam ? false : true));
            hitTargetParallel.Add(hitTargetSerial);

            mainSerialTasks.Add(hitTargetParallel);

            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldHptaken, (int)dmgAfterShield);
        }


        //Add it to action
        seqData.GetSeqAction().Add(mainParallelTasks);
        seqData.GetSeqAction().Add(mainSerialTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }
    /// <summary>
    /// Spawns the explosion effect beside the target, waits 0.5 s, then shakes the target and plays
    /// the blast sound. A null ship or sequence ends the coroutine at once with no effect.
    /// </summary>
    IEnumerator HardcodedDevestatorCannonsHitTarget(ShipCombat c, ActionSeqData seqData)
    {
        if (c == null)
        {
            yield break;
        }
        if (seqData == null)
        {
            yield break;
        }

        // Team ships get +1 and others -1. The effect is shifted 3 units along the target's right
        // axis, to one side or the other, and then turned to face the target.
        int directionModifier = c.isTeam() ? 1 : -1;
        string prefabSkill = "fx_DevastatorCannonsExplosions";
        GameObject explosion = CombatUIUtil.current.GetFxObject(prefabSkill, c.go.transform.position, c.go.transform.rotation, 7f);
        explosion.transform.position += c.go.transform.right * 3f * directionModifier;
        explosion.transform.LookAt(c.go.transform);
        explosion.SetActive(true);

        float elapsedTime = 0;
        float targetHitTime = .5f;

        // The wait sums scaled frame time, so it follows Time.timeScale and ends on the first
        // frame past 0.5 s.
        while (elapsedTime < targetHitTime)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        c.ShakeShip(new Vector3(1f, 1f, 1.5f), 1f);
        AudioManager.current.play_sfx("sfx_nuke_static_explosion");
    }

    /// <summary>
    /// Ray Storm selects targets the same way, but uses a fixed base damage and its own caster
    /// positioning. It plays two caster shots and then one shot per target, and defers every bar
    /// update and explosion to the post-action collection.
    /// </summary>
    void ProcessRayStorm(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null)
        {
            return;
        }

        ShipCombat active = seqData.activeShip;
        ShipCombat target = null;
        bool isTeam = active.isTeam();
        ShipCombat[,] arrship;

        if (isTeam)
        {
            arrship = rightFormationGrid;
        }
        else
        {
            arrship = leftFormationGrid;
        }

        List<ShipCombat> targets = new List<ShipCombat>();
        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                target = arrship[col, row];
                if (IsValidTarget(target))
                {
                    targets.Add(target);
                    break;
                }
            }
        }

        if (targets.Count == 0)
        {
            return;
        }

        // The caster uses PositionShipForRaystorm, while targets still use
        // PositionShipForCinematicCoroutine below.
        seqData.GetSeqAction().Add(PositionShipForRaystorm(active, true));

        ParallelTaskCollection mainParallelTasks = new ParallelTaskCollection();
        SerialTaskCollection mainSerialTasks = new SerialTaskCollection();
        SerialTaskCollection cameraSeqTasks = new SerialTaskCollection();

        ShipPrefabScript script_shipfab = active.go.GetComponentInChildren<ShipPrefabScript>();
        if (script_shipfab == null)
        {
            return;
        }

        CameraSequence mainCameraSeq1 = new CameraSequence();
        mainCameraSeq1.cameraStartPosition = new Vector3(1f, 1.0f, 0f);
        mainCameraSeq1.cameraLookAtPosition = new Vector3(0, 0, 0f);
        mainCameraSeq1.alwaysLookAt = true;
        mainCameraSeq1.isUsingPath = false;
        mainCameraSeq1.cameraEndPosition = new Vector3(1.5f, -0.8f, 0);
        mainCameraSeq1.duration = 1.5f;
        mainCameraSeq1.minDuration = 1.5f;

        CameraSequence mainCameraSeq2 = new CameraSequence();
        mainCameraSeq2.cameraStartPosition = new Vector3(0.1f, 1.3f, 0f);
        mainCameraSeq2.cameraLookAtPosition = new Vector3(0f, 0f, 0f);
        mainCameraSeq2.alwaysLookAt = true;
        mainCameraSeq2.isUsingPath = false;
        mainCameraSeq2.cameraEndPosition = new Vector3(0.1f, 1.3f, 0f);
        mainCameraSeq2.duration = 2.0f;
        mainCameraSeq2.minDuration = 2.0f;

        CameraSequence mainCameraSeq3 = new CameraSequence();
        mainCameraSeq3.cameraStartPosition = new Vector3(1.3f, 0.4f, 2f);
        mainCameraSeq3.cameraLookAtPosition = new Vector3(0f, 0f, 0f);
        mainCameraSeq3.alwaysLookAt = true;
        mainCameraSeq3.isUsingPath = false;
        mainCameraSeq3.cameraEndPosition = new Vector3(1f, 0.4f, 1.7f);
        mainCameraSeq3.duration = 3.0f;
        mainCameraSeq3.minDuration = 2.0f;

        // The two caster shots play one after another, 1.5 s then 2 s, while HardcodedRaystormFire
        // and the info display run alongside them.
        cameraSeqTasks.Add(PlayCameraSequence(active, mainCameraSeq1));
        cameraSeqTasks.Add(PlayCameraSequence(active, mainCameraSeq2));

        mainParallelTasks.Add(cameraSeqTasks);
        mainParallelTasks.Add(HardcodedRaystormFire(active)); //Fires between camera sequences: mid storm

        //Generic
        mainParallelTasks.Add(DisplayDamageInfoCoroutine(active.ShipSpecialName, active.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));;

        int dmgType = (int)Weapon.DamageType.Energy;
        // Base damage ignores weapons: 500 plus 25 per power point. For example, power 12 gives
        // 800 to each target.
        float totalDmg = 500f + active.power * 25.0f;

        //Calculate with type
        float dmgAfterShield = 0;
        int shieldHptaken = 0;
        int oldShield = 0;

        for (int i = 0; i < targets.Count; i++)
        {
            target = targets[i];

            if (target == null)
            {
                continue;
            }

            //Hide single hp panel of target;
            ShowSingleHpPanel(target, false);

            // The target's single hp panel has just been hidden, before the target is positioned
            // and damaged.
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

            /////////// RECEIVER /////////////////
            /////// Reset vars
            shieldHptaken = 0;
            oldShield = (int)target.shieldHp;

            if (target.shieldHp > 0f)
            {
                dmgAfterShield = CombatUtil.CalculateDmgAfterShield(totalDmg, dmgType, target);
                shieldHptaken = oldShield - (int)target.shieldHp;
            }
            else
            {
                dmgAfterShield = totalDmg;
            }

            if (dmgAfterShield != 0)
            {
                dmgAfterShield = CombatUtil.CalculateDmg(dmgAfterShield, dmgType, active, target);
                // Same rounding as the barrages: up to the next integer, never below 1 once the
                // hull step runs.
                dmgAfterShield = Mathf.Max(1, Mathf.CeilToInt(dmgAfterShield));
                target.receiveDamage((int)dmgAfterShield);
            }

            /// Animations for Being Hit
            ParallelTaskCollection hitTargetParallel = new ParallelTaskCollection();
            SerialTaskCollection hitTargetSerial = new SerialTaskCollection();

            // Add damage display to value
            Color32 effecColor = GetDamageEffectivenessColor(dmgType, target);
            hitTargetSerial.Add(UpdateDisplayDamageCoroutine(0, shieldHptaken + (int)dmgAfterShield, string.Empty, effecColor, effecColor));
            //Add HardcodedRaystormOnHit
            hitTargetSerial.Add(HardcodedRaystormOnHit(target));

            // Unlike the barrages, the bars update in post-action. After 0.3 s the shield and hp
            // bars animate together, then ExplodeShip runs if hp reached 0. There is no pause for
            // survivors.
            SerialTaskCollection hitAfterSeq = new SerialTaskCollection();
            ParallelTaskCollection hitAfterPar = new ParallelTaskCollection();
            hitAfterSeq.Add(DelayCoroutine(0.3f));

            // Add damage to shield and hull
            hitAfterPar.Add(UpdateShieldBar(target, shieldHptaken, string.Empty));
            hitAfterPar.Add(UpdateHPBar(target, (int)dmgAfterShield));

            hitAfterSeq.Add(hitAfterPar);

            if (target.hp <= 0f)
            {
                target.IsScheduledToExplode = true;
                hitAfterSeq.Add(ExplodeShip(target));
            }

            seqData.GetSeqPostAction().Add(hitAfterSeq);

            // Add camera angle for hit target
            hitTargetParallel.Add(PlayCameraSequence(target, mainCameraSeq3));
            // The same mainCameraSeq3 object is used for every target's shot; only the ship passed
            // to PlayCameraSequence changes.
            hitTargetParallel.Add(hitTargetSerial);

            mainSerialTasks.Add(hitTargetParallel);

            // Popups are appended after this target's bar chain, so within the post-action
            // collection each target's bars come before its popups.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldHptaken, (int)dmgAfterShield);
        }

        //Add it to action
        seqData.GetSeqAction().Add(mainParallelTasks);
        seqData.GetSeqAction().Add(mainSerialTasks);
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        // Among these specials, only Ray Storm registers ResetDamageInfoPanel on completion.
        seqData.GetSeqAction().onComplete += ResetDamageInfoPanel;
        // A final 1.5 s delay follows every target's bar chain and popups in the post-action
        // collection.
        seqData.GetSeqPostAction().Add(DelayCoroutine(1.5f));
    }
}
