/*
 * Runs the scripted visuals of a combat round in Combat2: camera moves around an acting ship,
 * turret aiming, projectiles leaving the attacker and arriving at the defender, and ship
 * explosions. It also handles the bookkeeping around them: marking dead ships, resetting ships and
 * camera, building status panels and reporting the end of combat. Most animation methods are
 * coroutines that count Time.deltaTime up to a fixed length, so a caller that yields them waits
 * that long. They share Camera.main, the chars, leftChars and rightChars arrays, the game_state
 * string and the interuptResetCameraCouroutine flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UniRx;

//Combat View
public partial class Combat2 : MonoBehaviour {

    #region Animation - Cutscene

    // behind - ship
    private IEnumerator CameraOnShipFront(ShipCombat c, bool isTeam = true)
    {
        // A null ship ends the coroutine at once, so a caller that yields it does not wait at all.
        if (c == null)
            yield break;

        float elapsedTime = 0;
        float duration = 3.0f;

        // The sign flips the sideways offset, so enemy ships are framed from the mirrored side.
        int directionModifier = 1;
        if (!isTeam)
            directionModifier = -1;

        // The start point is 2 units ahead, 0.5 to the side and 0.5 up in the ship's own axes. The
        // target is only 0.5 units closer, so the camera makes a slow push-in.
        Vector3 initialPosition = c.go.transform.position;
        initialPosition += c.go.transform.forward * 2.0f;
        initialPosition += c.go.transform.right * 0.5f * directionModifier;
        initialPosition += c.go.transform.up * 0.5f;

        Vector3 targetPosition = c.go.transform.position;
        targetPosition += c.go.transform.forward * 1.5f;
        targetPosition += c.go.transform.right * 0.5f * directionModifier;
        targetPosition += c.go.transform.up * 0.5f;

        Vector3 lookAtPosition = c.go.transform.position;

        // The camera jumps to the start point and faces the ship before the tween begins, so no
        // blend from the previous shot shows.
        Camera.main.transform.position = initialPosition;
        Camera.main.transform.LookAt(lookAtPosition);

        System.Collections.Hashtable tweenArgs = new System.Collections.Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", targetPosition);
        tweenArgs.Add("time", duration);
        tweenArgs.Add("looktarget", lookAtPosition);
        tweenArgs.Add("looktime", 1f);

        // Stopping tweens already on the camera keeps an earlier MoveTo from fighting this one.
        iTween.Stop(Camera.main.gameObject);
        iTween.MoveTo(Camera.main.gameObject, tweenArgs);

        // The wait ends one second before the 3 s tween does, so the caller resumes while the
        // camera is still moving.
        while (elapsedTime < (duration - 1.0f))
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    // side - ship
    private IEnumerator CameraOnShipTurrets(ShipCombat c, bool isTeam = true)
    {
        if (c == null)
            yield break;

        float elapsedTime = 0;
        float duration = 3.5f;

        // The mirror sign works as in CameraOnShipFront.
        int directionModifier = 1;
        if (!isTeam)
            directionModifier = -1;

        // The camera sits one unit to the side at the ship's centre and drifts 0.5 units back
        // while looking slightly ahead of centre, where the turrets are framed.
        Vector3 initialPosition = c.go.transform.position;
        initialPosition += c.go.transform.forward * 0.0f;
        initialPosition += c.go.transform.right * 1.0f * directionModifier;
        initialPosition += c.go.transform.up * 0.5f;

        Vector3 targetPosition = c.go.transform.position;
        targetPosition += c.go.transform.forward * -0.5f;
        targetPosition += c.go.transform.right * 1.0f * directionModifier;
        targetPosition += c.go.transform.up * 0.5f;

        Vector3 lookAtPosition = c.go.transform.position;
        lookAtPosition += c.go.transform.forward * 0.6f;

        Camera.main.transform.position = initialPosition;

        Camera.main.transform.LookAt(lookAtPosition);

        System.Collections.Hashtable tweenArgs = new System.Collections.Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", targetPosition);
        tweenArgs.Add("time", duration);
        tweenArgs.Add("looktarget", lookAtPosition);
        tweenArgs.Add("looktime", 0.5f);

        iTween.Stop(Camera.main.gameObject);
        iTween.MoveTo(Camera.main.gameObject, tweenArgs);

        // Unlike the front shot, this wait covers the whole 3.5 s tween.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    // side - above - ship
    private IEnumerator CameraOnFighter(ShipCombat c, bool isTeam = true)
    {
        if (c == null)
            yield break;

        float elapsedTime = 0;
        float duration = 2.5f;

        int directionModifier = 1;
        if (!isTeam)
            directionModifier = -1;

        // The camera starts 25 units ahead of the fighter and flies to 2 units ahead in 2.5 s,
        // which gives a fast fly-by toward it.
        Vector3 cameraPosition = c.go.transform.position;
        cameraPosition += c.go.transform.forward * 25.0f;
        cameraPosition += c.go.transform.right * 1.0f * directionModifier;
        cameraPosition += c.go.transform.up * 1.0f;

        Vector3 cameraDestination = c.go.transform.position;
        cameraDestination += c.go.transform.forward * 2.0f;
        cameraDestination += c.go.transform.right * 1.0f * directionModifier;
        cameraDestination += c.go.transform.up * 1.0f;

        Vector3 cameraLookAt = c.go.transform.position;
        cameraLookAt += c.go.transform.forward * 1.0f;

        Camera.main.transform.position = cameraPosition;
        Camera.main.transform.LookAt(cameraLookAt);

        System.Collections.Hashtable tweenArgs = new System.Collections.Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", cameraDestination);
        tweenArgs.Add("time", duration);
        tweenArgs.Add("looktarget", cameraLookAt);
        tweenArgs.Add("looktime", 0.5f);

        iTween.MoveTo(Camera.main.gameObject, tweenArgs);

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    // behind - mecha
    private IEnumerator CameraOnMecha(ShipCombat c, bool isTeam = true)
    {
        if (c == null)
            yield break;

        float elapsedTime = 0;
        float duration = 1.2f;

        // This is the same mirror sign as the other cameras, written as a conditional expression.
        int directionModifier = isTeam ? 1 : -1;

        bool hasPlayedSfx = false;

        // The pitch offset is applied to shipGo only when the mecha prefab script is present.
        MechaPrefabScript mps = c.go.GetComponentInChildren<MechaPrefabScript>();
        if (mps != null)
            c.shipGo.transform.Rotate(mps.CutsceneRotationOffset.x, 0, 0);

        // This rolls the whole mecha 40 degrees, to the other side for enemies. The rotation adds
        // to the current one; ResetAllShipPositions later sets c.go back to originRotation.
        c.go.transform.Rotate(Vector3.forward, -40f * directionModifier);

        MinigunBarrelSpin script = c.go.GetComponentInChildren<MinigunBarrelSpin>();
        Animator anim = c.go.GetComponentInChildren<Animator>();

        // The barrel spin starts at once, while the shooting animation and sound wait until 0.3 s
        // in.
        if (script != null)
            script.isFiring = true;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;

            if (elapsedTime > 0.3f && anim != null)
            {
                anim.SetBool("isShooting", true);

                // The flag keeps the minigun sound to one play, even though this branch runs on
                // every frame after 0.3 s.
                if (!hasPlayedSfx)
                {
                    AudioManager.current.play_sfx("sfx_minigun_soft", false);
                    hasPlayedSfx = true;
                }
            }

            if (elapsedTime > 1.2f && anim != null)
                anim.SetBool("isShooting", false);

            yield return null;
        }

        // The barrels stop spinning once the 1.2 s window ends.
        if (script != null)
            script.isFiring = false;
    }

    // shake
    public IEnumerator CameraOnReceiveDamage(ShipCombat c, bool isTeam = true)
    {
        if (c == null)
            yield break;
    }

    #endregion

    #region Animation - Shoot

    /// <summary>
    /// Aims the ship's turrets at rotateTarget and then holds for 2 s, so the caller waits while
    /// the turrets rotate.
    /// </summary>
    private IEnumerator AnimateShipTurrets(ShipCombat c, Vector3 rotateTarget, bool physicalFlg, bool energyFlg)
    {
        if (c == null)
            yield break;

        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if (script == null)
            yield break;

        // The turrets are reset before aiming, so the aim always starts from their rest pose.
        script.ResetTurrets();

        // Each turret type animates only when the caller asks for it and the prefab reports having
        // that type.
        if (physicalFlg && script.HasPhysicalTurrets)
            script.AnimateTurrets(ShipPrefabScript.TurretType.PhysicalTurret, rotateTarget);

        if (energyFlg && script.HasEnergyTurrets)
            script.AnimateTurrets(ShipPrefabScript.TurretType.EnergyTurret, rotateTarget);

        float elapsedTime = 0;
        while (elapsedTime < 2f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Plays a ship's death with a 0.5 s lead-in, then the explosion, a camera shake, effects and
    /// sound, and a 1 s tail.
    /// </summary>
    private IEnumerator ExplodeShip(ShipCombat c)
    {
        if (c == null)
            yield break;

        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if (script == null)
            yield break;

        float elapsedTime = 0;
        float duration = 0.5f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        script.Explode();
        iTween.ShakeRotation(Camera.main.gameObject, iTween.Hash("amount", cameraShakeAmount, "islocal", true, "time", 0.5f));

        // The engine holder is looked up by child name on shipGo and hidden when it exists.
        Transform engineHolder = c.shipGo.transform.Find("EngineHolder");
        if (engineHolder != null)
            engineHolder.gameObject.SetActive(false);

        GameObject explosion = CombatUIUtil.current.GetFxObject("Explosions/Death_Explosion", c.go.transform.position, c.go.transform.rotation, 5f);
        explosion.SetActive(true);
        AudioManager.current.play_sfx("combat/explosions/sfx_enemy_death_explosion");

        // The HP display is forced to zero and the panel hidden. The panel and hpBar are the
        // references that CreateStatusPanel stored on the ship.
        if (c.statusPanel != null)
        {
            c.displayHp = 0;
            c.displayHpTarget = -99999;
            c.hpBar.value = 0;
            c.statusPanel.SetActive(false);
        }

        c.ShowChargingEffect(false);

        elapsedTime = 0;
        duration = 1f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Plays the attacker's volley: after delay seconds, each shot fires from every valid spawn
    /// point, and each projectile flies straight along the spawn's forward axis.
    /// </summary>
    private IEnumerator GenerateWeaponFire(ShipCombat c, Weapon weapon, Vector3 rotateTarget, float delay = 0.4f)
    {
        if (c == null)
            yield break;

        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if (script == null)
            yield break;

        float elapsedTime = 0;
        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // This maps the weapon onto a spawn-point type. Explosive damage wins first; otherwise
        // Heavy density means Physical and Light means Energy. Any other density stays None.
        Weapon.DamageType type = Weapon.DamageType.None;
        if (weapon.damageType == (int)Weapon.DamageType.Explosive)
            type = Weapon.DamageType.Explosive;
        else
        {
            switch ((Weapon.Density)weapon.density)
            {
                case Weapon.Density.Heavy:
                    type = Weapon.DamageType.Physical;
                    break;
                case Weapon.Density.Light:
                    type = Weapon.DamageType.Energy;
                    break;
            }
        }

        // A missing or empty list ends the coroutine without firing.
        List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(type, rotateTarget);
        if (spawnList == null || spawnList.Count == 0)
            yield break;

        int totalShot = weapon.totalShot;
        float travelTime = weapon.travelTime;
        float delayBetweenShots = weapon.delayTime;
        string prefabOnShootName = string.Empty;
        string prefabWeaponName = string.Empty;
        string prefabSoundName = string.Empty;

        // The "FX/" prefixed names only test for presence and appear in warnings; GetFxObject
        // receives the bare names from the weapon.
        if (weapon.prefabOnshoot != null && weapon.prefabOnshoot != string.Empty)
            prefabOnShootName = "FX/" + weapon.prefabOnshoot;

        if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty)
            prefabWeaponName = "FX/" + weapon.prefabWeapon;

        if (weapon.sfxWeapon != null && weapon.sfxWeapon != string.Empty)
            prefabSoundName = weapon.sfxWeapon;

        for (int i = 0; i < totalShot; i++)
        {
            elapsedTime = 0;

            GameObject prefabOnShoot = null;
            GameObject prefabWeapon = null;
            Hashtable tweenArgs = null;

            for (int b = 0; b < spawnList.Count; b++)
            {
                GameObject spawn = spawnList[b];
                if (spawn == null)
                    continue;

                //instantiate
                if (prefabOnShootName != string.Empty)
                {
                    try
                    {
                        // If the muzzle effect fails, the warning is logged and the shot carries
                        // on without it.
                        prefabOnShoot = CombatUIUtil.current.GetFxObject(weapon.prefabOnshoot, spawn.transform.position, spawn.transform.rotation, 3f);
                        prefabOnShoot.SetActive(true);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning("Unable to Instantiate " + prefabOnShootName);
                        if (ex != null)
                            Debug.LogError(ex.ToString());
                    }
                }

                // shot - travel
                if (prefabWeaponName != string.Empty)
                {
                    try
                    {
                        prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, spawn.transform.position, spawn.transform.rotation, 3f);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
                        if (ex != null)
                            Debug.LogError(ex.ToString());
                        // If the projectile cannot be fetched, the cannon projectile from
                        // Resources is used instead, so the tween below still has an object.
                        prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
                    }

                    prefabWeapon.SetActive(true);
                    tweenArgs = new System.Collections.Hashtable();
                    tweenArgs.Add("easeType", "linear");
                    tweenArgs.Add("time", travelTime);
                    // The projectile moves WEAPON_TRAVEL_DISTANCE along the spawn's forward axis
                    // in the weapon's travelTime, at constant speed.
                    tweenArgs.Add("position", spawn.transform.position + (spawn.transform.forward * WEAPON_TRAVEL_DISTANCE));
                    tweenArgs.Add("orientToPath", true);

                    ProjectilePrefabScript prefabScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                    if (prefabScript != null)
                    {
                        prefabScript.ResetProjectile();
                        // The projectile script is reset before reuse and then flagged for a
                        // specific ship.
                        prefabScript.IsTargetingSpecificShip = true;
                    }

                    iTween.MoveTo(prefabWeapon, tweenArgs);
                }
            }

            // SFX
            if (prefabSoundName != string.Empty)
                AudioManager.current.play_sfx(prefabSoundName);

            // The wait happens only for multi-shot weapons with a positive delay, and never after
            // the last shot. For example, with totalShot 3 and delayTime 0.2, it waits after shots
            // 1 and 2, about 0.4 s in all.
            if (totalShot > 1)
            {
                // The delay parameter is reused here as the gap between shots.
                delay = delayBetweenShots;
                if (delay > 0 && i < totalShot - 1)
                {
                    while (elapsedTime < delay)
                    {
                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the incoming half of a volley at target t. The attacker's spawn points are moved as a
    /// group next to t, and from there projectiles fly to random points on t.
    /// </summary>
    private IEnumerator GenerateWeaponFireDef(ShipCombat c, ShipCombat t, Weapon weapon, Vector3 rotateTarget, bool isTeam, bool ignoreShield)
    {
        if (c == null)
            yield break;

        ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
        if (script == null)
            yield break;

        float elapsedTime = 0;
        float delay = 0;

        // The side sign comes from the attacker's c.isTeam(), not from the isTeam parameter.
        int directionModifier = c.isTeam() ? -1 : 1;

        Vector3 spawnPosition = t.go.transform.position;
        float distance;
        float travelTime;

        // for transport
        if (t.shipclass.id == (int)ShipClass.ShipClassID.Transport
            || t.shipclass.id == (int)ShipClass.ShipClassID.TransportCloaked)
        {
            distance = 3.0f;
            // Travel time scales to the shorter flight, keeping the weapon's speed. For example,
            // if travelTime is 2 and WEAPON_TRAVEL_DISTANCE is 10, a 3.5 unit flight takes 0.7 s.
            travelTime = (weapon.travelTime / WEAPON_TRAVEL_DISTANCE) * distance;
            spawnPosition += t.go.transform.right * 0.35f * directionModifier;
            spawnPosition += t.go.transform.forward * distance;
        }
        else
        {
            distance = 3.5f;
            travelTime = (weapon.travelTime / WEAPON_TRAVEL_DISTANCE) * distance;
            spawnPosition += t.go.transform.forward * 0.5f;
            spawnPosition += t.go.transform.right * distance * directionModifier;
        }
        // Adding this offset to each spawn point keeps the attacker's spawn layout while placing
        // it near the target.
        Vector3 translateVector = (spawnPosition - c.go.transform.position);

        // Collider Size
        BoxCollider shipCollider = t.shipGo.GetComponentInChildren<BoxCollider>();
        Vector3 shipColliderSize = Vector3.zero;
        Vector3 randomHitSpot = Vector3.zero;
        float varianceX = 0, varianceY = 0, varianceZ = 0;
        // The spread is ±25% of the collider bounds along x and ±30% along y and z, around the
        // target's position. Without a box collider, hits fall within 0.1 units of the centre.
        if (shipCollider != null)
        {
            shipColliderSize = shipCollider.bounds.size;
            varianceX = (shipColliderSize.x * 0.25f);
            varianceY = (shipColliderSize.y * 0.30f);
            varianceZ = (shipColliderSize.z * 0.30f);
        }

        // spawn list
        Weapon.DamageType type = Weapon.DamageType.None;
        // This uses the same type mapping as GenerateWeaponFire, so the same spawn points are
        // chosen on the attacker.
        if (weapon.damageType == (int)Weapon.DamageType.Explosive)
            type = Weapon.DamageType.Explosive;
        else
        {
            switch ((Weapon.Density)weapon.density)
            {
                case Weapon.Density.Heavy:
                    type = Weapon.DamageType.Physical;
                    break;
                case Weapon.Density.Light:
                    type = Weapon.DamageType.Energy;
                    break;
            }
        }

        List<GameObject> spawnList = script.GetValidWeaponSpawnLocation(type, rotateTarget);
        if (spawnList == null || spawnList.Count == 0)
            yield break;

        // etc
        int totalShot = weapon.totalShot;
        float delayBetweenShots = weapon.delayTime;
        string prefabWeaponName = string.Empty;

        if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty)
            prefabWeaponName = "FX/" + weapon.prefabWeapon;

        for (int i = 0; i < totalShot; i++)
        {
            elapsedTime = 0;

            Hashtable tweenArgs = null;

            for (int b = 0; b < spawnList.Count; b++)
            {
                GameObject spawn = spawnList[b];
                if (spawn == null)
                    continue;

                //instantiate
                if (prefabWeaponName != string.Empty)
                {
                    GameObject prefabWeapon;
                    try
                    {
                        // The last argument gives the effect travelTime plus a second, enough to
                        // outlast its flight.
                        prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, spawn.transform.position + translateVector, spawn.transform.rotation, travelTime + 1.0f);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
                        if (ex != null)
                            Debug.LogError(ex.ToString());
                        // The cannon projectile is the fallback, as in GenerateWeaponFire.
                        prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position + translateVector, spawn.transform.rotation) as GameObject;
                    }

                    prefabWeapon.SetActive(true);
                    tweenArgs = new System.Collections.Hashtable();
                    tweenArgs.Add("easeType", "linear");
                    tweenArgs.Add("time", travelTime);
                    tweenArgs.Add("orientToPath", true);

                    // A new random hit spot is drawn for each projectile, so shots from one volley
                    // spread over the hull.
                    if (shipCollider != null)
                        randomHitSpot = t.go.transform.position + new Vector3(Random.Range(-varianceX, varianceX), Random.Range(-varianceY, varianceY), Random.Range(-varianceZ, varianceZ));
                    else
                        randomHitSpot = t.go.transform.position + (Random.insideUnitSphere * 0.1f);

                    // missile - set path
                    if (type == Weapon.DamageType.Explosive)
                    {
                        // Despite the names, the Y offset is applied along the spawn's right axis
                        // and the Z offset along its up axis.
                        float cpXOffset = Random.Range(0.2f, 0.5f);
                        float cpYOffset = Random.Range(-0.8f, 0.8f);
                        float cpZOffset = Random.Range(-1.2f, 1.2f);

                        Vector3 cpPosition = spawn.transform.position + translateVector;
                        cpPosition += spawn.transform.forward * cpXOffset;

                        // The curve is used only when the control point's height differs from the
                        // projectile's current height. Otherwise the missile flies straight to the
                        // hit spot.
                        if (cpPosition.y != prefabWeapon.transform.position.y)
                        {
                            cpPosition += spawn.transform.right * cpYOffset;
                            cpPosition += spawn.transform.up * cpZOffset;

                            // A two-point path sends the missile through the control point before
                            // it reaches the hit spot.
                            Vector3[] path = new Vector3[2] { cpPosition, randomHitSpot };
                            tweenArgs.Add("path", path);
                        }
                        else
                            tweenArgs.Add("position", randomHitSpot);
                    }
                    else
                        tweenArgs.Add("position", randomHitSpot);

                    // The projectile script gets what it needs for impact: the target ship, the
                    // moving object and the explosion effect.
                    ProjectilePrefabScript prefabScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                    if (prefabScript != null)
                    {
                        prefabScript.ResetProjectile();
                        prefabScript.fxExplosionName = weapon.prefabExplosion;
                        prefabScript.ignoreShield = ignoreShield;
                        prefabScript.movingGameObject = prefabWeapon;
                        prefabScript.targetShip = t;
                        prefabScript.IsTargetingSpecificShip = true;

                        // Hits that ignore the shield use the weapon's own explosion sound. Other
                        // hits use a shield impact sound chosen by damage type, and missiles also
                        // get the shockwave effect.
                        if (ignoreShield)
                        {
                            // no impact
                            prefabScript.sfxExplosionName = weapon.sfxExplosion;
                        }
                        else
                        {
                            // shield impact - missile impact
                            prefabScript.sfxExplosionName = CombatUtil.GetShieldImpactSFX((int)type);

                            if (type == Weapon.DamageType.Explosive)
                                prefabScript.fxExplosionName = "fx_MissileShockwaveExplosion";
                        }
                    }

                    iTween.MoveTo(prefabWeapon, tweenArgs);
                }
            } // list

            // The gap between shots follows the same rules as in GenerateWeaponFire.
            if (totalShot > 1)
            {
                delay = delayBetweenShots;
                if (delay > 0 && i < totalShot - 1)
                {
                    while (elapsedTime < delay)
                    {
                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }
                }
            }
        } // i

        // A final wait of one travel time lets the last volley land before the coroutine ends.
        elapsedTime = 0;
        while (elapsedTime < travelTime)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    #endregion Animation - Shoot

    private void ProcessTurnEnd()
    {
    }

    /// <summary>
    /// Marks ships at zero HP as deactivated, then moves to "awaiting_end" when either side has no
    /// ship above zero HP.
    /// </summary>
    private void CheckForDeadShips()
    {
        for (int i = 0; i < totalCount; i++)
        {
            if (chars[i] == null)
                continue;

            // Only ships still active in the hierarchy and not already flagged are marked. HP must
            // be exactly zero.
            if (chars[i].hp == 0 && !chars[i].deactivated && chars[i].go.activeInHierarchy)
            {
                chars[i].deactivated = true;
            }
        }

        bool hasLeftPlayer = false;
        bool hasRightPlayer = false;

        // The scan stops at the first survivor. A null side array counts as a side with no
        // survivors and ends combat.
        if (leftChars != null)
        {
            for (int i = 0; i < playerCount; i++)
            {
                ShipCombat c = leftChars[i];
                if (c == null)
                    continue;

                if (c.hp > 0)
                {
                    hasLeftPlayer = true;
                    break;
                }
            }
        }

        if (rightChars != null)
        {
            for (int i = 0; i < enemyCount; i++)
            {
                ShipCombat c = rightChars[i];
                if (c == null)
                    continue;

                if (c.hp > 0)
                {
                    hasRightPlayer = true;
                    break;
                }
            }
        }

        // end combat
        if (!hasLeftPlayer || !hasRightPlayer)
        {
            game_state = "awaiting_end";
            return;
        }
    }

    /// <summary>
    /// Puts every ship back at its stored origin and rotation, resets its turrets, and marks ships
    /// at zero HP as deactivated, just as CheckForDeadShips does.
    /// </summary>
    void ResetAllShipPositions()
    {
        for (int i = 0; i < totalCount; i++)
        {
            if (chars[i] == null)
                continue;

            ShipCombat c = chars[i];

            // Team ships still warping in are placed 10 units behind their origin. The forward
            // axis is read before the rotation is restored, so the offset follows the ship's
            // heading at that moment.
            if (c.isTeam() && c.isWarpingIn)
            {
                // Tweens are stopped first, or a running MoveTo would carry the ship away from the
                // reset position.
                iTween.Stop(c.go);
                c.go.transform.position = c.originPosition + (c.go.transform.forward * -10.0f);
                c.go.transform.rotation = c.originRotation;
            }
            else
            {
                iTween.Stop(c.go);
                c.go.transform.position = c.originPosition;
                c.go.transform.rotation = c.originRotation;
            }

            // reset turrets
            ShipPrefabScript script = c.go.GetComponentInChildren<ShipPrefabScript>();
            if (script != null)
                script.ResetTurrets();

            if (c.hp == 0 && !c.deactivated && c.go.activeInHierarchy)
                c.deactivated = true;
        }
    }

    /// <summary>
    /// Snaps the camera to its default position, rotation and field of view at once, and drops any
    /// follow target.
    /// </summary>
    public void ResetCameraPosition()
    {
        if (cameraFollowScript != null)
            cameraFollowScript.target = null;

        // Setting the flag makes a running ResetCameraPositionCouroutine exit on its next frame,
        // so it cannot drag the camera after the snap.
        interuptResetCameraCouroutine = true;
        iTween.Stop(Camera.main.gameObject);
        Camera.main.transform.position = this.defaultCamPos;
        Camera.main.transform.rotation = this.defaultCamRotation;
        Camera.main.fieldOfView = this.defaultFov;
    }

    /// <summary>
    /// The camera counts as movable only while no basic or special attack cutscene is being
    /// awaited.
    /// </summary>
    public bool CanMoveCamera()
    {
        if (isAwaitingBasicAtkCutscene
            || isAwaitingSpecialAtkCutscene)
            return false;

        return true;
    }

    /// <summary>
    /// Starts the smooth reset only when the camera may move. The flag is cleared first, so a prior
    /// snap does not cancel the new run at once.
    /// </summary>
    public void StartResetCameraCouroutine()
    {
        if (!CanMoveCamera())
            return;

        interuptResetCameraCouroutine = false;
        StartCoroutine(ResetCameraPositionCouroutine());
    }

    /// <summary>
    /// Eases the camera from where it is to the default position in about 0.5 s. Rotation is not
    /// interpolated.
    /// </summary>
    private IEnumerator ResetCameraPositionCouroutine()
    {
        float t = 0;
        Vector3 startPosition = Camera.main.transform.position;
        Vector3 endPosition = this.defaultCamPos;

        float startFov = Camera.main.fieldOfView;
        float endFov = this.defaultFov;

        while (t < 1)
        {
            if (interuptResetCameraCouroutine)
                yield break;

            // Doubling deltaTime makes t reach 1 in half a second, and the clamp makes the last
            // frame land exactly on the end values.
            t += Time.deltaTime * 2;
            if (t > 1)
                t = 1f;
            // The FOV is rounded to whole degrees. For example, from 40 to 60 at t = 0.25 the FOV
            // is 45.
            Camera.main.fieldOfView = Mathf.Round(Mathf.Lerp(startFov, endFov, t));
            Camera.main.transform.position = Vector3.Lerp(startPosition, endPosition, t);
            yield return null;
        }
    }

    /// <summary>
    /// Jitters the camera sideways for 0.3 s, then puts it back where it started.
    /// </summary>
    private IEnumerator Shake()
    {
        float duration = 0.3f;
        float magnitude = 0.2f;

        float elapsed = 0f;
        Vector3 originalCamPos = Camera.main.transform.position;

        while (elapsed < duration)
        {

            elapsed += Time.deltaTime;

            float percentComplete = elapsed / duration;
            // The damper stays 1 for the first 75% of the shake and then falls to zero. At 87.5%
            // it is 1 − (3.5 − 3) = 0.5, and at 100% it is 0.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
            float x = Random.value * 2.0f - 1.0f;

            x *= magnitude * damper;

            // x is set to the jitter value itself, while y and z keep their saved values.
            Camera.main.transform.position = new Vector3(x, originalCamPos.y, originalCamPos.z);

            yield return null;
        }

        // The saved position is restored after the loop, so the shake leaves no offset.
        Camera.main.transform.position = originalCamPos;
    }

    /// <summary>
    /// Builds a ship's on-screen status panel under shipStatusPanel and stores the panel, script
    /// and bar references on the ship, where other code such as ExplodeShip reads them.
    /// </summary>
    private void CreateStatusPanel(ShipCombat target)
    {
        // A ship without a main crew shows the no-crew thumbnail.
        string emblemName = target.mainCrew == null ? "Thumb/crew_none" : target.mainCrew.iconNameThumb;

        GameObject statusPanelInstance = Instantiate(Resources.Load("GUI/CombatShipStatusUnity")) as GameObject;
        statusPanelInstance.transform.SetParent(shipStatusPanel.transform);
        statusPanelInstance.transform.localScale = new Vector3(1, 1, 1);

        CombatShipStatusUnityUIScript statusPanelScript = statusPanelInstance.GetComponentInChildren<CombatShipStatusUnityUIScript>();

        if (statusPanelScript != null)
        {
            // The crew image loads in a coroutine, so it may appear after the panel does.
            StartCoroutine(Utils.SetTextureAssetBundle(emblemName, statusPanelScript.CrewImg, Utils.TextureType.Crew));

            statusPanelScript.SetupTeam(target.isTeam());

            statusPanelScript.UpArrow.SetActive(false);
            statusPanelScript.DownArrow.SetActive(false);

            // A ship with zero or negative shield capacity gets a max of 1 instead.
            if (target.shieldHpMax <= 0)
                statusPanelScript.ShieldBar.maxValue = 1;
            else
                statusPanelScript.ShieldBar.maxValue = target.shieldHpMax;
            statusPanelScript.ShieldBar.value = target.shieldHp;

            // The HP bar starts full at hpMax, whatever the ship's current HP. The action bar
            // starts empty.
            statusPanelScript.HpBar.maxValue = target.hpMax;
            statusPanelScript.HpBar.value = target.hpMax;

            statusPanelScript.ActionBar.maxValue = target.currentMaxAction;
            statusPanelScript.ActionBar.value = 0;

            statusPanelScript.CrewDialogue.SetActive(false);

            target.statusPanel = statusPanelInstance;
            target.shipStatusScript = statusPanelScript;
            target.hpBar = statusPanelScript.HpBar;
            target.shieldBar = statusPanelScript.ShieldBar;
            target.actionBar = statusPanelScript.ActionBar;
            statusPanelScript.ship = target.go;
            }
    }

    /// <summary>
    /// Ends combat: hides the combat UI and reports the result, either from a fixed result for the
    /// tutorials or by posting to the server.
    /// </summary>
    void EndCombat()
    {
        // The trigger flag is set before the guard, so it is set even when the end was already
        // handled.
        hasEndCombatTriggered = true;

        // The guard keeps a repeated call from posting the result twice.
        if (game_state == "end" || game_state == "end_display")
            return;

        ShowHpPanel(false);
        ShowLoadingAnimation(true);

        // Time scale goes back to 1, so nothing after combat stays slowed or sped up.
        Time.timeScale = 1;

        ShowAttackIndicator(false, true);
        ShowAttackIndicator(false, false);

        game_state = "end";

        CombatUIUtil.current.CalculateHpLeft();

        // Both tutorials feed ResCombatEnd a fixed winning result and return without contacting
        // the server.
        if (isCombatTutorial)
        {
            string mockMessage = "{\"Rating\":\"3\",\"IsWin\":\"true\",\"XpGain\":\"0\",\"CreditsGain\":\"0\",\"Loot\":{},\"LootSkills\":[],\"NewStage\":[],\"NewArea\":[],\"VisibleStages\":[],\"IsSpecial\":\"true\",\"IsNoDeath\":\"true\",\"IsUnscathed\":\"true\"}";
            ResCombatEnd(mockMessage);
            DialogueManager.StopConversation();
            DialogueManager.StartConversation("CombatTutorial7");
            cep.enemyName.text = LocalizationPackage.Language.Get("ENEMY_FLEET");
            return;
        }
        else if (isCombatTutorial2)
        {
            TutorialController.UpdateTutorialProgress(7);
            string mockMessage = "{\"Rating\":\"3\",\"IsWin\":\"true\",\"XpGain\":\"0\",\"CreditsGain\":\"0\",\"Loot\":{},\"LootSkills\":[],\"NewStage\":[],\"NewArea\":[],\"VisibleStages\":[],\"IsSpecial\":\"true\",\"IsNoDeath\":\"true\",\"IsUnscathed\":\"true\"}";
            CombatState.state = "combatTutorial2";
            ResCombatEnd(mockMessage);
            cep.enemyName.text = LocalizationPackage.Language.Get("ENEMY_FLEET");
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("combatDetails", GetShipHpLeft());
        form.AddField("key", CombatState.key);
        form.AddField("isSpecial", CombatState.isEndSpecial ? "1" : "0");

        // The resource node id is sent once and then cleared, so a later combat does not carry it
        // over.
        if (CombatState.resourceNodeId != 0)
        {
            Utils.DebugLog(" CombatState node id is :" + CombatState.resourceNodeId);
            form.AddField("resourceNodeId", CombatState.resourceNodeId);
            CombatState.resourceNodeId = 0;
        }

        System.Action callServerWithRetryFunc = null;
        string uri = string.Empty;
        string error = string.Empty;
        // The endpoint and error text depend on CombatState.state. Only "explore" and "pvp" set
        // them.
        if (CombatState.state == "explore")
        {
            uri = "explore/end2";
            error = "Error End Exploration";
        }
        else if (CombatState.state == "pvp")
        {
            uri = "pvp/end3";
            error = "Error End PvP";
        }

        // The action passes itself to CreatePost, so the same post with the same form can be
        // issued again from there.
        callServerWithRetryFunc = () =>
        {
            BgServer.CreatePost(uri, form, null, true, callServerWithRetryFunc)
            .Subscribe(x => ResCombatEnd(x),
                ex => BgServer.ErrorResponse(ex, error));
        };
        callServerWithRetryFunc();
    }
}
