/*
 * Builds the queued animations and applies the damage for several ship special attacks: a barrage
 * on a whole formation row, a single missile strike, and two fighter strafing runs. It also has
 * effect coroutines for the raystorm special. Each Process method calculates and applies damage to
 * the target at once. It then fills the ActionSeqData's start-turn, action and post-action
 * collections with coroutines that replay the result on screen. Parallel task collections run the
 * attacker's camera, fire and name banner together. Serial collections play a hit's effects in
 * order. Every Process method that reaches its end registers ResetAllShipPositions and
 * ResetCameraPosition on the action sequence's completion.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Svelto.Tasks;
using SimpleJSON;
using static Utils;

public partial class Combat2 : MonoBehaviour {
    #region FullAuto
    /// <summary>
    /// Uses the single target chosen by GetSingleTarget only to pick a row, then hits every valid
    /// ship in that row of the opposing grid with the same base damage. Damage is applied to each
    /// ship while the sequence is built, so the coroutines queued here only show results that are
    /// already final.
    /// </summary>
    void ProcessFullAuto(ActionSeqData seqData) {
        if ( seqData == null || seqData.activeShip == null ) {
            return;
        }
        ShipCombat activeShip = seqData.activeShip;
        ShipCombat target = GetSingleTarget( activeShip );
        if ( target == null ) {
            return;
        }
        bool isTeam = activeShip.isTeam();
        List<ShipCombat> targets = new List<ShipCombat>();
        // A ship on the team side attacks the right grid, and any other ship attacks the left
        // grid. The target's row index is read from that grid.
        ShipCombat[,] formationGrid = isTeam ? rightFormationGrid : leftFormationGrid;
        int row = target.row;
        // Scans every column of the target's row, so if the target sits in row 1, the cells [1,0]
        // to [1,MAX_COL-1] are checked. IsValidTarget filters out empty or invalid cells, and the
        // original target is picked up again by this scan.
        for ( int col = 0; col < MAX_COL; col++ ) {
            target = formationGrid[row, col];
            if ( IsValidTarget( target ) ) {
                targets.Add( target );
            }
        }
        if ( targets.Count == 0 ) {
            return;
        }
        // Queued before the turret and damage tasks so the attacker is already in its cinematic
        // pose when they start.
        seqData.GetSeqAction().Add( PositionShipForCinematicCoroutine( activeShip, true ) );
        ParallelTaskCollection sourceTasks = new ParallelTaskCollection();
        SerialTaskCollection targetTasks = new SerialTaskCollection();
        ShipPrefabScript script = activeShip.go.GetComponentInChildren<ShipPrefabScript>();
        if ( script == null ) {
            return;
        }
        // The diagonal turret direction depends on the attacker's side, and the same vector aims
        // both the source cannon fire and the per-target weapon effects below.
        Vector3 turretDirection = isTeam ? script.TurretDirectionDiagonalRight : script.TurretDirectionDiagonalLeft;
        SerialTaskCollection turretTasks = new SerialTaskCollection();
        ParallelTaskCollection fireTasks = new ParallelTaskCollection();
        // Two volleys run in parallel: eight physical rounds and four energy rounds. Both use a 2
        // second travel time and 0.1 second gaps between turrets and between rounds.
        fireTasks.Add( GenerateSpecialCannonFire( activeShip, Weapon.DamageType.Physical, turretDirection, 8, 2f, 0.1f, 0.1f, "fx_CannonFire1", "fx_CannonProjectile", "sfx_cannonfire3" ) );
        fireTasks.Add( GenerateSpecialCannonFire( activeShip, Weapon.DamageType.Energy, turretDirection, 4, 2f, 0.1f, 0.1f, "fx_CannonFire2", "fx_CannonProjectile2", "sfx_cannonfire2" ) );
        // The serial collection rotates the turrets first and only then starts both volleys. The
        // whole turret chain runs alongside the camera and the name banner.
        turretTasks.Add( AnimateShipTurrets( activeShip, turretDirection, true, true ) );
        turretTasks.Add( (IEnumerable)fireTasks );
        sourceTasks.Add( (IEnumerable)turretTasks );

        CameraSequence cameraSequence = new CameraSequence();
        cameraSequence.cameraStartPosition = new Vector3( 1f, 0.4f, 2f );
        cameraSequence.cameraLookAtPosition = new Vector3( 0f, 0f, 1f );
        cameraSequence.alwaysLookAt = false;
        cameraSequence.isUsingPath = false;
        cameraSequence.cameraEndPosition = new Vector3( 1f, 0.4f, 1f );
        cameraSequence.duration = 5f;
        cameraSequence.minDuration = 4f;
        sourceTasks.Add( PlayCameraSequence( activeShip, cameraSequence ) );
        sourceTasks.Add( DisplayDamageInfoCoroutine( activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0.5f ) );

        // These two inline configurations build throwaway Weapon objects through Weapon.init. They
        // only drive the per-target incoming fire effects in GenerateWeaponFireDef; the damage
        // itself comes from totalDamage.
        string physicalWeaponJson = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":2,\"DelayTime\":0.5,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire1\",\"PrefabWeapon\":\"fx_CannonProjectile\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
        string energyWeaponJson = "{\"DamageType\":1,\"Density\":1,\"TotalShot\":5,\"DelayTime\":0.1,\"TravelTime\":1,\"PrefabOnshoot\":\"fx_CannonFire2\",\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxExplosion\":\"explosion\"}";
        JSONNode physicalWeaponNode = JSON.Parse( physicalWeaponJson );
        JSONNode energyWeaponNode = JSON.Parse( energyWeaponJson );
        Weapon physicalWeapon = new Weapon();
        physicalWeapon.init( physicalWeaponNode );
        Weapon energyWeapon = new Weapon();
        energyWeapon.init( energyWeaponNode );

        int damageType = (int)Weapon.DamageType.Physical;
        // Calculated once as 1.5 times the attacker's physical weapon damage and reused unchanged
        // for each ship in the row. For example, 200 weapon damage gives 300 before shield and
        // resistance.
        float totalDamage = CombatUtil.GetTotalWeaponDamage( activeShip, damageType ) * 1.5f;
        float hullDamage = 0f;
        int shieldDamage = 0;
        int shieldBefore = 0;
        for ( int i = 0; i < targets.Count; i++ ) {
            target = targets[i];
            if ( target == null ) {
                continue;
            }
            seqData.GetSeqAction().Add( PositionShipForCinematicCoroutine( target, false ) );
            // Reset for each target so a ship without shields does not inherit the previous ship's
            // shield damage.
            shieldDamage = 0;
            shieldBefore = (int)target.shieldHp;
            if ( target.shieldHp > 0f ) {
                // CalculateDmgAfterShield lowers target.shieldHp itself and returns what passes
                // through, so shield damage is measured as the drop. For example, a shield going
                // from 300 to 120 gives 180.
                hullDamage = CombatUtil.CalculateDmgAfterShield( totalDamage, damageType, target );
                shieldDamage = shieldBefore - (int)target.shieldHp;
            } else {
                hullDamage = totalDamage;
            }
            // A hull value of zero means the shield absorbed everything, so the hull calculation
            // and receiveDamage are skipped.
            if ( hullDamage != 0f ) {
                hullDamage = CombatUtil.CalculateDmg( hullDamage, damageType, activeShip, target );
                // Rounded up with a floor of 1, so any hit that gets past the shield removes hull.
                // For example, 0.2 becomes 1 and 12.3 becomes 13.
                hullDamage = Mathf.Max( 1, Mathf.CeilToInt( hullDamage ) );
                target.receiveDamage( (int)hullDamage );
            }
            ParallelTaskCollection hitTasks = new ParallelTaskCollection();
            SerialTaskCollection damageTasks = new SerialTaskCollection();
            Color32 damageColor = GetDamageEffectivenessColor( damageType, target );
            // The damage counter shows shield and hull damage added together. The shield bar and
            // HP bar then animate their own parts after the incoming fire effects.
            damageTasks.Add( UpdateDisplayDamageCoroutine( 0, shieldDamage + (int)hullDamage, string.Empty, damageColor, damageColor, null, null ) );
            damageTasks.Add( GenerateWeaponFireDef( activeShip, target, physicalWeapon, turretDirection, isTeam, true ) );
            damageTasks.Add( GenerateWeaponFireDef( activeShip, target, energyWeapon, turretDirection, isTeam, true ) );
            damageTasks.Add( UpdateShieldBar( target, shieldDamage, string.Empty ) );
            damageTasks.Add( UpdateHPBar( target, (int)hullDamage ) );
            // The ship's hp has already been reduced above, so a ship destroyed by this hit is
            // flagged at once and its explosion replaces the half-second pause.
            if ( target.hp <= 0f ) {
                target.IsScheduledToExplode = true;
                damageTasks.Add( ExplodeShip( target ) );
            } else {
                damageTasks.Add( DelayCoroutine( 0.5f ) );
            }
            hitTasks.Add( CameraOnReceiveDamage( target, !isTeam ) );
            hitTasks.Add( (IEnumerable)damageTasks );
            // Each target's hit is added to a serial collection, so ships in the row react one
            // after another rather than all at once.
            targetTasks.Add( (IEnumerable)hitTasks );
            // Popup text goes into the post-action sequence, so it appears after the whole barrage
            // has finished.
            CreatePopupTextShieldAndHull( seqData.GetSeqPostAction(), target, shieldDamage, (int)hullDamage, 0.4f );
        }
        // Order matters: the attacker's firing block finishes before the first target reacts, and
        // a one-second pause closes the action.
        seqData.GetSeqAction().Add( (IEnumerable)sourceTasks );
        seqData.GetSeqAction().Add( (IEnumerable)targetTasks );
        seqData.GetSeqAction().Add( DelayCoroutine( 1f ) );
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }
    #endregion

    #region Raystorm
    /// <summary>
    /// Finds a RayStormScript under the ship's shipGo, or spawns the RayStormHelper prefab parented
    /// to the ship's go. It then starts the spin with a 2 second fire delay and plays the laser
    /// sound half a second later.
    /// </summary>
    IEnumerator HardcodedRaystormFire(ShipCombat c) {
        if ( c == null ) {
            yield break;
        }
		// SET SOURCE SHIP EFFECT
        RayStormScript script = c.shipGo.GetComponentInChildren<RayStormScript>();
        if ( script == null ) {
            GameObject shotHelper;
		    // The helper is spawned at the ship's position and rotation and parented to its go, so
		    // it follows the ship while it moves.
		    shotHelper = Instantiate(Resources.Load("Ships/RayStormHelper"), c.go.transform.position, c.go.transform.rotation) as GameObject;
		    shotHelper.transform.parent = c.go.transform;
            script = shotHelper.GetComponentInChildren<RayStormScript>();
            if ( script == null ) {
                yield break;
            }
        }
        script.parentShip = c.go;
        script.FireDelay = 2f;
        script.StartSpin();

        float elapsedTime = 0f;
        // A frame-based wait that adds Time.deltaTime each frame, so it lasts at least 0.5 seconds
        // of game time.
        while ( elapsedTime < 0.5f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        AudioManager.current.play_sfx( "sfx_big_laser" );
    }


    /// <summary>
    /// Attaches a rotating hit helper to the target, then sets off two raystorm explosions at the
    /// ship's position, 0.3 seconds and about 1.3 seconds after the start. Each explosion has its
    /// own sound.
    /// </summary>
    IEnumerator HardcodedRaystormOnHit(ShipCombat c) {
        if ( c == null ) {
            yield break;
        }
		// SET TARGET SHIP EFFECT
        GameObject raystormOnHitHelper = Instantiate( Resources.Load( "Ships/RayStormOnHitHelper" ) ) as GameObject;
        RayStormOnHitHelper script = raystormOnHitHelper.GetComponentInChildren<RayStormOnHitHelper>();
        // Parenting followed by zeroing the local position and rotation centres the helper on the
        // target ship, whatever spot it was spawned at.
        raystormOnHitHelper.transform.SetParent( c.go.transform );
        raystormOnHitHelper.transform.localPosition = Vector3.zero;
        raystormOnHitHelper.transform.localRotation = Quaternion.identity;
        // If the prefab has no helper script, the spawned object is destroyed at once and no
        // explosions play.
        if ( script == null ) {
            Destroy(raystormOnHitHelper);
            yield break;
        }
        script.StartRotate();
        // The helper destroys itself after the script's spinDuration, independently of how long
        // this coroutine runs.
        Destroy(raystormOnHitHelper, script.spinDuration);
        float elapsedTime = 0f;
        while ( elapsedTime < 0.3f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        GameObject explosion = CombatUIUtil.current.GetFxObject( "fx_RaystormExplosion", c.go.transform.position, c.go.transform.rotation, 3f );
        explosion.SetActive(true);
        AudioManager.current.play_sfx( "explosion" );
        elapsedTime = 0f;
        while ( elapsedTime < 1f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        GameObject explosion2 = CombatUIUtil.current.GetFxObject( "fx_RaystormExplosion", c.go.transform.position, c.go.transform.rotation, 3f );
        explosion2.SetActive(true);
        AudioManager.current.play_sfx( "explosion" );
    }
    #endregion

    #region Megaton
    /// <summary>
    /// Strikes one target, the current one or, if that is invalid, the enemy with the least hp,
    /// with a large explosive hit. It queues a missile launch from the attacker and a missile
    /// falling onto the target.
    /// </summary>
    void ProcessMegaton(ActionSeqData seqData) {
        if ( seqData == null || seqData.activeShip == null ) {
            return;
        }
        ShipCombat activeShip = seqData.activeShip;
        ShipCombat target = activeShip.target;
        bool isTeam = activeShip.isTeam();
        if ( !IsValidTarget( target ) ) {
            // Falls back to GetSingleTargetLeastHp when the ship's own target is missing or no
            // longer valid. A second invalid result aborts the special before anything is queued.
            target = GetSingleTargetLeastHp( activeShip.isTeam() );
        }
        if ( !IsValidTarget( target ) ) {
            return;
        }
        // The attack indicator plays in the start-turn sequence, before either ship is moved into
        // its cinematic pose.
        seqData.GetSeqStartTurn().Add( AnimateAttackIndicatorCoroutine( activeShip, target, 0.8f ) );
        seqData.GetSeqAction().Add( PositionShipForCinematicCoroutine( activeShip, true ) );
        seqData.GetSeqAction().Add( PositionShipForCinematicCoroutine( target, false ) );
        ParallelTaskCollection sourceTasks = new ParallelTaskCollection();
        SerialTaskCollection targetTasks = new SerialTaskCollection();

        CameraSequence cameraSequence = new CameraSequence();
        cameraSequence.cameraStartPosition = new Vector3( 1f, 1f, 2f );
        cameraSequence.cameraLookAtPosition = new Vector3( 0f, 0f, 1f );
        cameraSequence.alwaysLookAt = false;
        cameraSequence.isUsingPath = false;
        cameraSequence.cameraEndPosition = new Vector3( 1f, 1f, 0.5f );
        cameraSequence.duration = 4f;
        cameraSequence.minDuration = 3f;
        sourceTasks.Add( PlayCameraSequence( activeShip, cameraSequence ) );
        sourceTasks.Add( HardcodedMegatonFire( activeShip ) );
        sourceTasks.Add( DisplayDamageInfoCoroutine( activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0.5f ) );

        int damageType = (int)Weapon.DamageType.Explosive;
        // A flat 1000 plus three times the explosive weapon damage. For example, 200 weapon damage
        // gives 1600 before shield and resistance.
        float totalDamage = 1000f + CombatUtil.GetTotalWeaponDamage( activeShip, damageType ) * 3f;
        float hullDamage = 0f;
        int shieldDamage = 0;
        int shieldBefore = (int)target.shieldHp;
        float hpBefore = target.hp;
        if ( target.shieldHp > 0f ) {
            hullDamage = CombatUtil.CalculateDmgAfterShield( totalDamage, damageType, target );
            shieldDamage = shieldBefore - (int)target.shieldHp;
        } else {
            hullDamage = totalDamage;
        }
        if ( hullDamage != 0f ) {
            hullDamage = CombatUtil.CalculateDmg( hullDamage, damageType, activeShip, target );
            // Rounded to the nearest integer, with no floor of 1 as in the row barrage, so a hull
            // hit below 0.5 rounds to zero.
            hullDamage = CombatUtil.toNearestInt( hullDamage );
            target.receiveDamage( (int)hullDamage );
        }
        Color32 damageColor = GetDamageEffectivenessColor( damageType, target );
        // The damage counter is updated immediately while the sequence is built, not as a queued
        // coroutine.
        UpdateDisplayDamage( 0, shieldDamage + (int)hullDamage, string.Empty, damageColor, damageColor, null, null );

        ParallelTaskCollection hitTasks = new ParallelTaskCollection();
        SerialTaskCollection damageTasks = new SerialTaskCollection();
        damageTasks.Add( HardcodedMegatonHit( target ) );
        damageTasks.Add( UpdateShieldBar( target, shieldDamage, string.Empty ) );
        // The HP bar is driven by the actual hp lost, measured from hpBefore, rather than by the
        // rounded hullDamage value.
        damageTasks.Add( UpdateHPBar( target, hpBefore - target.hp ) );
        // Unlike the row barrage, a surviving target gets no trailing delay; the shared one-second
        // delay follows the whole action instead.
        if ( target.hp <= 0f ) {
            target.IsScheduledToExplode = true;
            damageTasks.Add( ExplodeShip( target ) );
        }
        hitTasks.Add( CameraOnReceiveDamage( target, !isTeam ) );
        hitTasks.Add( (IEnumerable)damageTasks );
        targetTasks.Add( (IEnumerable)hitTasks );
        seqData.GetSeqAction().Add( (IEnumerable)sourceTasks );
        seqData.GetSeqAction().Add( (IEnumerable)targetTasks );
        seqData.GetSeqAction().Add( DelayCoroutine( 1f ) );
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        CreatePopupTextShieldAndHull( seqData.GetSeqPostAction(), target, shieldDamage, (int)hullDamage, 0.4f );
    }

    /// <summary>
    /// Waits one second, then launches the megaton missile from just behind the ship (0.3 units
    /// against its forward axis). It tweens the missile 5 units along the ship's up axis over 3
    /// seconds with a cubic ease-in, while the launch sound plays.
    /// </summary>
    IEnumerator HardcodedMegatonFire(ShipCombat c) {
        Hashtable tweenArgs =  new Hashtable();
		
        GameObject ship = c.go;
        if ( ship == null ) {
            yield break;
        }
        float elapsedTime = 0f;
        while ( elapsedTime < 1f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        GameObject missile = CombatUIUtil.current.GetFxObject( "fx_MissileMegaton", ship.transform.position + ship.transform.forward * -0.3f, ship.transform.rotation, 3f );
        missile.SetActive(true);
        ProjectilePrefabScript projectileScript = missile.GetComponentInChildren<ProjectilePrefabScript>();
        if ( projectileScript != null ) {
            projectileScript.ResetProjectile();
            projectileScript.IsTargetingSpecificShip = true;
        }
		tweenArgs =  new Hashtable();
		tweenArgs.Add("easeType", "easeInCubic");
        tweenArgs.Add("amount", ship.transform.up * 5f );
		tweenArgs.Add("time", 3f );
        tweenArgs.Add("orientToPath", true );
        tweenArgs.Add("looktime", 0.1f );
        iTween.MoveBy( missile, tweenArgs );
        AudioManager.current.play_sfx( "sfx_missile" );
    }

    /// <summary>
    /// Drops a megaton missile from 2.5 units above the target onto the ship's position over 1
    /// second. The projectile is set up with the target ship, the megaton explosion effect and
    /// ignoreShield.
    /// </summary>
    IEnumerator HardcodedMegatonHit(ShipCombat c) {
        Hashtable tweenArgs =  new Hashtable();
        
        GameObject ship = c.go;
        ProjectilePrefabScript projectileScript = null;
        if ( ship == null ) {
            yield break;
        }
		GameObject missile = CombatUIUtil.current.GetFxObject( "fx_MissileMegaton", ship.transform.position + ship.transform.up * 2.5f, ship.transform.rotation, 1.5f );
        missile.SetActive(true);
        projectileScript = missile.GetComponentInChildren<ProjectilePrefabScript>();
        if ( projectileScript != null ) {
            projectileScript.ResetProjectile();
            projectileScript.fxExplosionName = "fx_MissileMegatonExplosion";
            projectileScript.sfxExplosionName = "explosion";
            projectileScript.ignoreShield = true;
            projectileScript.movingGameObject = missile;
            projectileScript.targetShip = c;
            projectileScript.IsTargetingSpecificShip = true;
        }
		tweenArgs =  new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", ship.transform.position );
		tweenArgs.Add("time", 1f );
		tweenArgs.Add("looktarget", ship.transform.position );
		tweenArgs.Add("orientToPath", true );
        tweenArgs.Add("looktime", 0.1f );
        iTween.MoveTo( missile, tweenArgs );

        float elapsedTime = 0f;
        // Holds for 1.5 seconds so the serial collection updates the shield and HP bars only after
        // the missile has arrived.
        while ( elapsedTime < 1.5f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    #endregion

    #region BulletTime
    /// <summary>
    /// Fires totalShot rounds. In each round every spawn location fires in turn, with a
    /// delayBetweenTurrets wait before each one. A round can spawn a muzzle effect and a projectile
    /// tweened WEAPON_TRAVEL_DISTANCE forward over travelTime. An empty effect name skips that
    /// effect.
    /// </summary>
    IEnumerator GenerateSpecialCannonFire(ShipCombat c, Weapon.DamageType type, Vector3 rotateTarget, int totalShot, float travelTime, float delayBetweenShots, float delayBetweenTurrets, string prefabOnShootName, string prefabWeaponName, string prefabSoundName) {
        if ( c == null ) {
            yield break;
        }
        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if ( script == null ) {
            yield break;
        }

        float elapsedTime = 0f;
        float delay = 0f;

        // Spawn points come from the ship prefab, filtered by damage type and aim direction. With
        // none, nothing fires.
        List<GameObject> spawnList = script.GetValidWeaponSpawnLocation( type, rotateTarget );
        if ( spawnList == null || spawnList.Count == 0 ) {
            yield break;
        }
        ProjectilePrefabScript projectileScript = null;
        for ( int i = 0; i < totalShot; i++ ) {
            elapsedTime = 0f;
            GameObject prefabOnShoot = null;
            GameObject prefabWeapon = null;
            Hashtable tweenArgs = null;
            for ( int j = 0; j < spawnList.Count; j++ ) {
                float elapsedTimeTurret = 0f;
                // The turret delay runs before the null check, so an empty spawn slot still takes
                // its share of time. For example, 8 rounds with 3 slots and 0.1 second gaps take
                // about 2.4 seconds of turret waits plus 0.7 seconds of round waits.
                while ( elapsedTimeTurret < delayBetweenTurrets ) {
                    elapsedTimeTurret += Time.deltaTime;
                    yield return null;
                }
                GameObject spawn = spawnList[j];
                if ( spawn == null ) {
                    continue;
                }
                if ( prefabOnShootName != string.Empty ) {
                    prefabOnShoot = CombatUIUtil.current.GetFxObject(prefabOnShootName, spawn.transform.position, spawn.transform.rotation, 3f );
                    prefabOnShoot.SetActive(true);
                }
                if ( prefabWeaponName != string.Empty ) {
                    prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3f );
                    prefabWeapon.SetActive(true);
                    projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                    if ( projectileScript != null ) {
                        projectileScript.ResetProjectile();
                        projectileScript.IsTargetingSpecificShip = true;
                    }
                    tweenArgs = new Hashtable();
                    tweenArgs.Add("easeType", "linear");
                    tweenArgs.Add("time", travelTime);
                    tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * Combat2.WEAPON_TRAVEL_DISTANCE);
                    tweenArgs.Add("orientToPath", true );
                    iTween.MoveTo( prefabWeapon, tweenArgs);
                    // The projectile is destroyed after travelTime, matching the tween, so it
                    // disappears as it reaches the end of its path.
                    Destroy( prefabWeapon, travelTime );
                    AudioManager.current.play_sfx( prefabSoundName );
                }                
            }
            // The pause between rounds is skipped after the last round, so the coroutine ends
            // right after the final projectile is launched.
            if ( totalShot > 1 ) {
                delay = delayBetweenShots;
                if ( delay > 0f && i < (totalShot - 1) ) {
                    while ( elapsedTime < delay ) {
                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }
                }
            }
        }        
    }

    /// <summary>
    /// A fighter special. When the start turn completes, the target is placed for the cinematic and
    /// the attacker is moved to a point offset from the target and turned to face it. Damage is
    /// applied at once through ProcessShipDamage, and the bars update in the post-action sequence.
    /// </summary>
    void ProcessBulletTime(ActionSeqData seqData) {
        if ( seqData == null || seqData.activeShip == null ) {
            return;
        }
        ShipCombat c = seqData.activeShip;
        ShipCombat t = c.target;
        if ( !IsValidTarget( t ) ) {
            t = GetSingleTargetLeastHp( c.isTeam() );
        }
        if ( !IsValidTarget( t ) ) {
            return;
        }
        seqData.GetSeqStartTurn().Add( AnimateAttackIndicatorCoroutine( c, t, 0.8f ) );
        // This runs when the attack indicator sequence ends. It places the attacker relative to
        // the target, through ConvertCameraSequenceVector, before the action sequence starts.
        seqData.GetSeqStartTurn().onComplete += () => {
            PositionShipForCinematic( t, false );
            c.go.transform.position = ConvertCameraSequenceVector( t, new Vector3( 7.6f, 2.7f, -4.5f ) );
            c.go.transform.LookAt( t.go.transform );
            AudioManager.current.play_sfx( "combat/ship_specials/sfx_boost_explode_and_sustained" );
        };
        ParallelTaskCollection tasks = new ParallelTaskCollection();
        tasks.Add( DisplayDamageInfoCoroutine( c.ShipSpecialName, c.ShipSpecialIconName, TextureType.Skill, 0.5f ) );
        int damageType = (int)Weapon.DamageType.Physical;
        // A flat 500 plus twice the physical weapon damage. For example, 200 weapon damage gives
        // 900 before ProcessShipDamage applies shield and resistance.
        float baseDamage = 500f + CombatUtil.GetTotalWeaponDamage( c, damageType ) * 2f;
        float shieldBefore = t.shieldHp;
        float hpBefore = t.hp;
        float totalDamage = ProcessShipDamage( baseDamage, damageType, c, t );
        // ProcessShipDamage changes the target's shield and hp, so the parts are measured as
        // before-minus-after differences. For example, a shield going from 100 to 0 and hp from
        // 800 to 40 give 100 and 760.
        int shieldDamage = (int)(shieldBefore - t.shieldHp);
        int hullDamage = (int)(hpBefore - t.hp);
        Color32 damageColor = GetDamageEffectivenessColor( damageType, t );
        UpdateDisplayDamage( 0, totalDamage, string.Empty, damageColor, damageColor, null, null );
        // A destroyed target explodes after a 1.5 second delay, running in parallel with the
        // camera flight and the gunfire, so the explosion falls mid-run.
        if ( t.hp <= 0f ) {
            SerialTaskCollection explodeTasks = new SerialTaskCollection();
            explodeTasks.Add( DelayCoroutine( 1.5f ) );
            explodeTasks.Add( ExplodeShip( t ) );
            tasks.Add( (IEnumerable)explodeTasks );
            t.IsScheduledToExplode = true;
        }
        tasks.Add( CameraOnFighterSpecial( c, t ) );
        tasks.Add( GenerateFighterFireSpecial( c, t, 1f ) );
        seqData.GetSeqAction().Add( (IEnumerable)tasks );
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        // The popup's hull figure is totalDamage minus the shield part. The HP bar below uses the
        // measured hp loss instead.
        CreatePopupTextShieldAndHull( seqData.GetSeqPostAction(), t, shieldDamage, (int)totalDamage - shieldDamage, 0.4f );
        seqData.GetSeqPostAction().Add( UpdateShieldBar( t, shieldDamage, string.Empty ) );
        seqData.GetSeqPostAction().Add( UpdateHPBar( t, hullDamage ) );
    }
    #endregion

    #region Stinger
    /// <summary>
    /// The same flow as the bullet-time special, with energy damage of 1.5 times the energy weapon
    /// damage plus 500. It also drains half of the target's maximum action, and the action bar is
    /// animated in the post-action sequence.
    /// </summary>
    void ProcessStinger(ActionSeqData seqData) {
        if ( seqData == null || seqData.activeShip == null ) {
            return;
        }
        ShipCombat c = seqData.activeShip;
        ShipCombat t = c.target;
        if ( !IsValidTarget( t ) ) {
            t = GetSingleTargetLeastHp( c.isTeam() );
        }
        if ( !IsValidTarget( t ) ) {
            return;
        }
        seqData.GetSeqStartTurn().Add( AnimateAttackIndicatorCoroutine( c, t, 0.8f ) );
        seqData.GetSeqStartTurn().onComplete += () => {
            PositionShipForCinematic( t, false );
            c.go.transform.position = ConvertCameraSequenceVector( t, new Vector3( 7.6f, 2.7f, -4.5f ) );
            c.go.transform.LookAt( t.go.transform );
            AudioManager.current.play_sfx( "combat/ship_specials/sfx_boost_explode_and_sustained" );
        };
        ParallelTaskCollection tasks = new ParallelTaskCollection();
        tasks.Add( DisplayDamageInfoCoroutine( c.ShipSpecialName, c.ShipSpecialIconName, TextureType.Skill, 0.5f ) );
        // Removes half of currentMaxAction from the target's action and clamps the result at zero.
        // For example, action 30 with a maximum of 100 gives -20, which becomes 0.
        t.action -= t.currentMaxAction * 0.5f;
        t.action = Mathf.Max( t.action, 0f );
        int damageType = (int)Weapon.DamageType.Energy;
        float baseDamage = CombatUtil.GetTotalWeaponDamage( c, damageType ) * 1.5f + 500f;
        float shieldBefore = t.shieldHp;
        float hpBefore = t.hp;
        float totalDamage = ProcessShipDamage( baseDamage, damageType, c, t );
        int shieldDamage = (int)(shieldBefore - t.shieldHp);
        int hullDamage = (int)(hpBefore - t.hp);
        Color32 damageColor = GetDamageEffectivenessColor( damageType, t );
        UpdateDisplayDamage( 0, totalDamage, string.Empty, damageColor, damageColor, null, null );
        if ( t.hp <= 0f ) {
            SerialTaskCollection explodeTasks = new SerialTaskCollection();
            explodeTasks.Add( DelayCoroutine( 1.5f ) );
            explodeTasks.Add( ExplodeShip( t ) );
            tasks.Add( (IEnumerable)explodeTasks );
            t.IsScheduledToExplode = true;
        }
        tasks.Add( CameraOnFighterSpecial( c, t ) );
        tasks.Add( GenerateFighterFireSpecial2( c, t, 1f ) );
        seqData.GetSeqAction().Add( (IEnumerable)tasks );
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        CreatePopupTextShieldAndHull( seqData.GetSeqPostAction(), t, shieldDamage, (int)totalDamage - shieldDamage, 0.4f );
        seqData.GetSeqPostAction().Add( UpdateShieldBar( t, shieldDamage, string.Empty ) );
        seqData.GetSeqPostAction().Add( UpdateHPBar( t, hullDamage ) );
        seqData.GetSeqPostAction().Add( UpdateActionBar( t ) );
    }

    /// <summary>
    /// Flies the attacking ship, not the camera, through three points placed relative to the
    /// target, over 5 seconds with sine easing. The camera follow script is pointed at the ship.
    /// The coroutine returns after 3.5 seconds while the tween keeps running.
    /// </summary>
    IEnumerator CameraOnFighterSpecial(ShipCombat c, ShipCombat t) {
        if ( c == null || t == null ) {
            yield break;
        }
        float duration = 5f;
        Vector3[] path = new Vector3[] {
                ConvertCameraSequenceVector(t, new Vector3( 2.403818f, 0.9f, -1.430122f)),
                ConvertCameraSequenceVector(t, new Vector3( -0.83f, 0.6898007f, 0.48990f)),
                ConvertCameraSequenceVector(t, new Vector3( -2.902371f, 1.610144f, 1.72990f))
        };
        Hashtable tweenArgs =  new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", duration);
        tweenArgs.Add("path", path);
        tweenArgs.Add("orientToPath", true );
        iTween.MoveTo( c.go, tweenArgs );
        if ( this.cameraFollowScript != null ) {
            this.cameraFollowScript.target = c.go.transform;
        }
        float elapsedTime = 0f;
        while ( elapsedTime < 3.5f ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// After shootDelay, fires six rounds from up to six of the ship's energy spawn points. Each
    /// projectile flies 15 units straight ahead and is set up to hit the target with shield
    /// ignored. One firing sound plays per round.
    /// </summary>
    IEnumerator GenerateFighterFireSpecial(ShipCombat c, ShipCombat t, float shootDelay = 1f) {
        if ( c == null || t == null ) {
            yield break;
        }

        float elapsedTime = 0f;
        while ( elapsedTime < shootDelay ) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if ( script == null ) {
            yield break;
        }
        GameObject[] spawnList = script.EnergyWeaponSpawnLocation;
        int maxFiringPosition = 6;
        int loopLimit = maxFiringPosition;
        int totalShot = 6;
        float distance = 15f;
        // Travel time grows with distance: 15 units times 0.1 times 1 gives 1.5 seconds per
        // projectile.
        float travelTime = distance * 0.1f * 1f;
        float delayBetweenShots = 0.15f;
        string prefabWeaponName = "fx_CannonProjectile";
        string prefabSoundName = "sfx_cannonfire2";

        float delay = 0f;
        for ( int i = 0; i < totalShot; i++ ) {
            elapsedTime = 0f;
            GameObject prefabWeapon = null;
            Hashtable tweenArgs = null;
            // Uses at most six spawn points. For example, a ship with 4 spawn points fires 4
            // projectiles per round and one with 10 fires 6.
            loopLimit = Mathf.Min(spawnList.Length, maxFiringPosition);
            for ( int j = 0; j < loopLimit; j++ ) {
                GameObject spawn = spawnList[j];
                if ( spawn == null ) {
                    continue;
                }
                if ( prefabWeaponName != string.Empty ) {

                    // If the effect pool call throws, the error is logged and the projectile is
                    // loaded straight from Resources so the shot still fires.
                    try {
                        prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3f );
                        
                    } catch (Exception e) {
                        Debug.LogWarning( "Unable to Instantiate " + prefabWeaponName );
                        if ( e != null ) {
                            Debug.LogError( e + "" );
                        }
                        prefabWeapon = Instantiate( Resources.Load( "FX/fx_CannonProjectile" ), spawn.transform.position, spawn.transform.rotation ) as GameObject;
                    }
                    prefabWeapon.SetActive(true);
                    tweenArgs = new Hashtable();
                    tweenArgs.Add("easeType", "linear");
                    tweenArgs.Add("time", travelTime);
                    tweenArgs.Add("orientToPath", true );
                    tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward * distance);
                    iTween.MoveTo( prefabWeapon, tweenArgs);

                    // set up projectile
                    ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                    if ( projectileScript != null ) {
                        projectileScript.ResetProjectile();
                        projectileScript.ignoreShield = true;
                        projectileScript.fxExplosionName = "fx_Explosion3";
                        projectileScript.sfxExplosionName = "explosion";
                        projectileScript.movingGameObject = prefabWeapon;
                        projectileScript.targetShip = t;
                        projectileScript.IsTargetingSpecificShip = true;
                    }
                }

            }
            if ( prefabSoundName != string.Empty ) {
                AudioManager.current.play_sfx( prefabSoundName );
            }
            // The 0.15 second gap between rounds is skipped after the sixth round. Across the run
            // this adds 0.75 seconds on top of the initial shootDelay.
            if ( totalShot > 1 ) {
                delay = delayBetweenShots;
                if ( delay > 0f && i < (totalShot - 1) ) {
                    while ( elapsedTime < delay ) {
                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }
                }
            }
        }
        
    }
    #endregion
}
