/*
 * Drives the combat screen's animated feedback: HP and action bars that ease toward new values, a
 * stacked panel of damage-info entries, quick weapon-fire volleys, camera moves set in ship-local
 * axes, and the repair special with its heal beams. Most of the work is done by coroutines. They
 * are started directly or added to Svelto task collections, so the order in which the collections
 * are built decides what plays when. Ships are lifted or lowered for cinematics by adding an
 * offset to their current position, and ResetAllShipPositions must undo it. Bar coroutines read
 * target values stored on ShipCombat and stop when a newer update changes those values.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour {
    /// <summary>
    /// Eases the HP bar toward a new value over about 0.2 s (t grows by 5 per second). The amount
    /// is subtracted from displayHpTarget, so a negative amount raises the bar. For example,
    /// displayHp 100 and amount 30 give a target of 70, and at t = 0.5 the bar shows
    /// Round(Lerp(100, 70, 0.5)) = 85.
    /// </summary>
    public IEnumerator UpdateHPBar(ShipCombat target, float amount) {
        if (target == null) {
            yield break;
        }

        // Calls stack on the shared target: two hits of 30 from a target of 100 leave it at 40,
        // not 70.
        target.displayHpTarget -= amount;

        float displayHp = target.displayHp;
        float targetHp  = target.displayHpTarget;
        float speed     = 5f;
        float t         = 0f;

        ShowHpPanel(true);

        while (t < 1f) {
            // A newer call has moved displayHpTarget, so this run stops and the newer one animates
            // from the current displayHp.
            if (targetHp != target.displayHpTarget) {
                yield break;
            }

            t += Time.deltaTime * speed;
                
            if (t > 1f) {
                t = 1f;
            }

            // Rounding keeps the bar and displayHp on whole HP values during the ease.
            target.displayHp = Mathf.Round(Mathf.Lerp(displayHp, targetHp, t));
            target.hpBar.value = target.displayHp;
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Same ease as UpdateHPBar, but the target is read straight from c.action, so the caller must
    /// set action before starting this.
    /// </summary>
    public IEnumerator UpdateActionBar(ShipCombat c) {
        float displayAction = c.actionBar.value;
        float targetAction  = c.action;
        float speed         = 5f;
        float t             = 0f;

        // update the action countdown as it increases
        c.UpdateActionCountdown();

        while (t < 1f) {
            // c.action changed since this run started, so a newer run owns the bar.
            if (targetAction != c.action) {
                yield break;
            }

            t += Time.deltaTime * speed;
            
            if (t > 1f) {
                t = 1f;
            }

            c.actionBar.value = Mathf.Round(Mathf.Lerp(displayAction, targetAction, t));
            yield return null;
        }
    }

    /// <summary>
    /// Returns every entry to the reset position and rewinds the slot counter, but keeps each
    /// entry's texture and text, unlike ResetDamageInfoPanel.
    /// </summary>
    public void HideDamageInfoPanel() {
        Utils.HideCanvasGroup(damageInfoPanel);
        currentDamageInfoIndex = 0;

        for (int i = 0; i < allDamageInfoArray.Length; i++) {
            GameObject obj = allDamageInfoArray[i];

            if (obj == null) {
                continue;
            }

            // Only objects that carry DamageInfoUnityUIScript count as entries, so other objects
            // in the array are left where they are.
            DamageInfoUnityUIScript script = obj.GetComponent<DamageInfoUnityUIScript>();
            if (script == null) {
                continue;
            }

            obj.transform.position = damageInfoResetPos.transform.position;
        }
    }

    /// <summary>
    /// Does what HideDamageInfoPanel does and also clears each entry's icon texture and its three
    /// labels, so no stale text shows on the next reveal.
    /// </summary>
    public void ResetDamageInfoPanel() {
        Utils.HideCanvasGroup(damageInfoPanel);
        currentDamageInfoIndex = 0;

        for (int i = 0; i < allDamageInfoArray.Length; i++) {
            GameObject obj = allDamageInfoArray[i];

            if (obj == null) {
                continue;
            }

            DamageInfoUnityUIScript script = obj.GetComponent<DamageInfoUnityUIScript>();
            if (script == null) {
                continue;
            }

            obj.transform.position = damageInfoResetPos.transform.position;

            if (script.iconTextureSprite != null) {
                script.iconTextureSprite.texture = null;
            }

            if (script.nameLabel != null) {
                script.nameLabel.text = String.Empty;
            }

            if (script.damageLabel != null) {
                script.damageLabel.text = String.Empty;
            }

            if (script.extraInfoLabel != null) {
                script.extraInfoLabel.text = String.Empty;
            }
        }
    }

    /// <summary>
    /// Waits `delay` seconds of frame time and then shows one entry. A delay of 0 leaves the loop
    /// at once, so the entry appears on the first step.
    /// </summary>
    public IEnumerator DisplayDamageInfoCoroutine(string damageName, string iconName, Utils.TextureType type = Utils.TextureType.Equipment, float delay = 0.5f) {
        float elapsedTime = 0f;

        while (elapsedTime < delay) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        DisplayDamageInfo(damageName, iconName, type);
    }

    /// <summary>
    /// Fills the next free entry and slides it to slot 0, pushing the earlier entries one slot
    /// further. With currentDamageInfoIndex = 2, entry 0 moves to slot 2, entry 1 to slot 1, and
    /// the new entry 2 to slot 0. Once the index reaches the array length, calls return without
    /// showing anything until a Hide or Reset rewinds it.
    /// </summary>
    private void DisplayDamageInfo(string damageName, string iconName, Utils.TextureType type = Utils.TextureType.Equipment) {
        if (damageInfoPanel == null) {
            return;
        }

        if (allDamageInfoArray == null) {
            return;
        }

        if (currentDamageInfoIndex >= allDamageInfoArray.Length) {
            return;
        }

        if (allDamageInfoArray[currentDamageInfoIndex] == null) {
            return;
        }

        Utils.ShowCanvasGroup(damageInfoPanel);

        GameObject obj = null;
        Hashtable tweenArgs = null;

        //Tween them up
        if (currentDamageInfoIndex != 0) {
            for (int i = 0; i < currentDamageInfoIndex; i++) {
                obj = allDamageInfoArray[i];
                if (obj == null) {
                    continue;
                }

                // Older entries sit further from slot 0, and the slot number is their distance
                // from the newest entry.
                int tweenInx = currentDamageInfoIndex - i;
                GameObject tweenPos = null;

                if (damageInfoTweenPosArray != null && tweenInx >= 0 && tweenInx < damageInfoTweenPosArray.Length) {
                    tweenPos = damageInfoTweenPosArray[tweenInx];
                }

                Vector3 targetPos;
                if (tweenPos != null) {
                    targetPos = tweenPos.transform.position;
                } else {
                    targetPos = damageInfoResetPos.transform.position;
                }

                tweenArgs = new Hashtable();
                tweenArgs.Add("easeType", "easeOutCubic");
                tweenArgs.Add("position", targetPos);
                tweenArgs.Add("time", 0.2f);
                // Stopping first keeps an unfinished slide from an earlier call from fighting the
                // new one.
                iTween.Stop(obj.transform.gameObject);
                iTween.MoveTo(obj.transform.gameObject, tweenArgs);
            }
        }

        tweenArgs = new Hashtable();
        obj = allDamageInfoArray[currentDamageInfoIndex];
        DamageInfoUnityUIScript script = obj.GetComponent<DamageInfoUnityUIScript>();
        if (script == null) {
            return;
        }

        if (script.nameLabel != null) {
            script.nameLabel.text = damageName;
        }

        if (script.iconTextureSprite != null) {
            // The icon loads from an asset bundle in its own coroutine, so the name and the slide
            // show before the texture arrives.
            StartCoroutine(Utils.SetTextureAssetBundle(iconName, script.iconTextureSprite, type, true, false));
        }

        tweenArgs.Add("easeType", "easeOutCubic");
        tweenArgs.Add("position", damageInfoTweenPosArray[0].transform.position);
        tweenArgs.Add("time", 0.5f);
        iTween.Stop(obj.transform.gameObject);
        iTween.MoveTo(obj.transform.gameObject, tweenArgs);

        // The counter advances only when an entry was placed, so early returns leave it unchanged.
        currentDamageInfoIndex++;
    }

    /// <summary>
    /// Waits a fixed 0.5 s, the same default as DisplayDamageInfoCoroutine, so a damage number
    /// lands after its entry has appeared.
    /// </summary>
    public IEnumerator UpdateDisplayDamageCoroutine(int index, float damage, string extraInfo = "", Color32? topColor = null, Color32? bottomColor = null, Color32? topColorExtra = null, Color32? bottomColorExtra = null) {
        float elapsedTime = 0f;
        float delay = 0.5f;

        while (elapsedTime < delay) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        UpdateDisplayDamage(index, damage, extraInfo, topColor, bottomColor, topColorExtra, bottomColorExtra);
    }

    /// <summary>
    /// Writes a number into an already placed entry, chosen by index. "N0" formats with group
    /// separators and no decimals, so 1234.6 shows as 1,235 in an English culture.
    /// </summary>
    public void UpdateDisplayDamage(int index, float damage, string extraInfo = "", Color32? topColor = null, Color32? bottomColor = null, Color32? topColorExtra = null, Color32? bottomColorExtra = null) {
        if (damageInfoPanel == null) {
            return;
        }

        if (allDamageInfoArray == null) {
            return;
        }

        if (index < 0 || index >= allDamageInfoArray.Length || allDamageInfoArray[index] == null) {
            return;
        }

        GameObject obj = allDamageInfoArray[index];
        DamageInfoUnityUIScript script = obj.GetComponent<DamageInfoUnityUIScript>();
        if (script == null) {
            return;
        }

        if (script.damageLabel != null) {
            // A missing colour falls back to PopupTextColorWhite, so the caller only passes the
            // colours it wants to change.
            script.damageLabel.color = (topColor == null) ? PopupTextColorWhite : topColor.Value;
            script.damageLabel.text = damage.ToString("N0");

            // The extra-info label is only touched when the damage label exists.
            if (script.extraInfoLabel != null) {
                script.extraInfoLabel.color = (topColorExtra == null) ? PopupTextColorWhite : topColorExtra.Value;
                script.extraInfoLabel.text = extraInfo;
            }
        }
    }

    /// <summary>
    /// Plays a volley from the attacker to the target. It waits 0.2 s, fires totalShot rounds from
    /// up to 8 spawn points, waits out the projectile flight, and then starts the queued task
    /// sequence and the shield and HP bar drops. The bars therefore move as the shots land, not
    /// when they leave.
    /// </summary>
    private IEnumerator GenerateWeaponFireQuick(ShipCombat c, ShipCombat t, Weapon weapon, bool ignoreShield, int shieldDmg = 0, int shipDmg = 0, SerialTaskCollection seq = null) {
        if (c == null) {
            yield break;
        }

        ShipPrefabScript battleShipScript = c.go.GetComponentInChildren<ShipPrefabScript>();
        if (battleShipScript == null) {
            yield break;
        }

        float elapsedTime = 0f;
        float delay = 0.2f;

        while (elapsedTime < delay) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        GameObject[] spawnList = null;

        // Explosive is checked before density, so an explosive weapon always uses the explosive
        // mounts. A weapon that is neither explosive, heavy nor light gets no list and ends the
        // coroutine without firing or updating bars.
        if (weapon.damageType == (int)Weapon.DamageType.Explosive) {
            spawnList = battleShipScript.ExplosiveWeaponSpawnLocation;
        } else if (weapon.density == (int)Weapon.Density.Heavy) {
            spawnList = battleShipScript.PhysicalWeaponSpawnLocation;
        } else if (weapon.density == (int)Weapon.Density.Light) {
            spawnList = battleShipScript.EnergyWeaponSpawnLocation;
        }

        if (spawnList == null || spawnList.Length == 0) {
            yield break;
        }

        int maxFiringPosition = 8;
        int loopLimit = maxFiringPosition;
        int totalShot = weapon.totalShot;
        float distance = Vector3.Distance(c.go.transform.position, t.go.transform.position);
        // Flight time scales with the real distance. At a distance equal to WEAPON_TRAVEL_DISTANCE
        // it is weapon.travelTime, and at twice that distance it doubles.
        float travelTime = weapon.travelTime / WEAPON_TRAVEL_DISTANCE * distance;
        float delayBetweenShots = weapon.delayTime;

        string prefabOnShootName = string.Empty;
        string prefabWeaponName = string.Empty;
        string prefabSoundName = string.Empty;

        // The "FX/" names are only used to test for emptiness and to build log messages;
        // GetFxObject is given the bare weapon field.
        if (weapon.prefabOnshoot != null && weapon.prefabOnshoot != string.Empty) {
            prefabOnShootName = "FX/" + weapon.prefabOnshoot;
        }

        if (weapon.prefabWeapon != null && weapon.prefabWeapon != string.Empty) {
            prefabWeaponName = "FX/" + weapon.prefabWeapon;
        }

        if (weapon.sfxWeapon != null && weapon.sfxWeapon != string.Empty) {
            prefabSoundName = weapon.sfxWeapon;
        }

        for (int i = 0; i < totalShot; i++) {
            // Resetting here lets the gap between shots be timed from the start of each shot.
            elapsedTime = 0f;

            GameObject prefabOnShoot = null;
            GameObject prefabWeapon = null;
            Hashtable tweenArgs = null;

            // Every shot fires from each of the first min(spawn count, 8) mounts, so a shot with
            // three mounts puts out three projectiles.
            loopLimit = Mathf.Min(spawnList.Length, maxFiringPosition);
            for (int j = 0; j < loopLimit; j++) {
                GameObject spawn = spawnList[j];
                if (spawn == null) {
                    continue;
                }

                if (prefabOnShootName != string.Empty) {
                    try {
                        prefabOnShoot = CombatUIUtil.current.GetFxObject(weapon.prefabOnshoot, spawn.transform.position, spawn.transform.rotation);
                        prefabOnShoot.SetActive(true);
                    } catch (Exception e) {
                        Debug.LogWarning("Unable to Instantiate " + prefabOnShootName);
                        if (e != null) {
                            Debug.LogError(e.ToString());
                        }
                    }
                }

                if (prefabWeaponName != string.Empty) {
                    try {
                        // The extra travelTime + 1f argument is one second longer than the flight.
                        prefabWeapon = CombatUIUtil.current.GetFxObject(weapon.prefabWeapon, spawn.transform.position, spawn.transform.rotation, travelTime + 1f);
                    } catch (Exception e) {
                        Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
                        if (e != null) {
                            Debug.LogError(e.ToString());
                        }
                        // If the pooled object can't be fetched, a plain cannon projectile from
                        // Resources stands in so the volley still shows.
                        prefabWeapon = Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
                    }

                    prefabWeapon.SetActive(true);

                    //Move the projectile, tween it
                    tweenArgs = new Hashtable();
                    tweenArgs.Add("easeType", "linear");
                    tweenArgs.Add("time", travelTime);
                    tweenArgs.Add("orientToPath", true);

                    if (weapon.damageType == (int)Weapon.DamageType.Explosive) { // Make path for missiles since they're bigger
                        //Point 1 is near the firing position
                        Vector3 firstVector = spawn.transform.position;
                        firstVector += spawn.transform.forward * 1.5f;

                        //Point 2 is a little closer, in the middle
                        Vector3 midVector = firstVector;
                        // The missile bends through a point a quarter of the ship-to-ship distance
                        // past the muzzle, toward the target, before closing in.
                        midVector += (t.go.transform.position - c.go.transform.position).normalized * (distance * 0.25f);

                        //Last point is at the hit ship
                        Vector3[] path = {
                            midVector,
                            t.go.transform.position + UnityEngine.Random.insideUnitSphere * 0.2f
                        };

                        tweenArgs.Add("path", path);
                    } else {
                        // A small random offset keeps rounds from converging on one exact point.
                        tweenArgs.Add("position", t.go.transform.position + UnityEngine.Random.insideUnitSphere * 0.1f);
                    }

                    iTween.MoveTo(prefabWeapon, tweenArgs);

                    ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
                    if (projectileScript != null) {
                        projectileScript.ResetProjectile();
                        projectileScript.fxExplosionName = weapon.prefabExplosion;
                        projectileScript.ignoreShield = ignoreShield;
                        projectileScript.movingGameObject = prefabWeapon;
                        projectileScript.targetShip = t;
                        projectileScript.IsTargetingSpecificShip = true;
                        // When the shield is ignored the projectile uses the weapon's own
                        // explosion sound. Otherwise it uses the shield-impact sound for the
                        // damage type, and explosive rounds swap to the shockwave effect.
                        if (ignoreShield) {
                            projectileScript.sfxExplosionName = weapon.sfxExplosion;
                        } else {
                            projectileScript.sfxExplosionName = CombatUtil.GetShieldImpactSFX(weapon.damageType);
                            if (weapon.damageType == (int)Weapon.DamageType.Explosive) {
                                projectileScript.fxExplosionName = "fx_MissileShockwaveExplosion";
                            }
                        }
                    }
                }
            }

            // The firing sound plays once per shot, however many mounts fired.
            if (prefabSoundName != string.Empty) {
                AudioManager.current.play_sfx(prefabSoundName, false);
            }

            if (totalShot > 1) {
                delay = delayBetweenShots;

                // The delay between shots is skipped after the last shot, so the volley ends right
                // after the final round.
                if (delay > 0f && i < (totalShot - 1)) {
                    while (elapsedTime < delay) {
                        elapsedTime += Time.deltaTime;
                        yield return null;
                    }
                }
            }   
        }

        elapsedTime = 0f;
        delay = travelTime;

        while (elapsedTime < delay) {
            // If combat ends during the flight, the wait is cut short and the bars update at once.
            if (IsCombatEnded()) {
                break;
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        //Run the Shield and HP damaged bar after the delay
        if (seq != null && seq.registeredTasks > 0) {
            // The queued collection only runs if something was registered in it.
            TaskRunner.Instance.Run(seq);
        }

        if (shieldDmg > 0) {
            StartCoroutine(UpdateShieldBar(t, shieldDmg, String.Empty));
        }

        if (shipDmg > 0) {
            StartCoroutine(UpdateHPBar(t, shipDmg));
        }
    }

    #region Damage Receive Camera Sequence
    //Camera Sequence pass in the ship raser and target to convert the position local to ship for position calculation
    private void InitCameraSequences() {
        // All vectors here are in ship-local axes and are turned into world positions by
        // ConvertCameraSequenceVector. The camera drifts from start to end while facing the
        // look-at point. The battleship variant is wider and runs 7 s instead of 4 s.
        receiveDmgCamSeqGeneral = new CameraSequence();
        receiveDmgCamSeqGeneral.cameraStartPosition = new Vector3(3.0f, 0.7f, 0.2f);
        receiveDmgCamSeqGeneral.cameraLookAtPosition = new Vector3(0, 0, 0);
        receiveDmgCamSeqGeneral.alwaysLookAt = true;
        receiveDmgCamSeqGeneral.isUsingPath = false;
        receiveDmgCamSeqGeneral.cameraEndPosition = new Vector3(3.0f, 0.7f, -0.2f);
        receiveDmgCamSeqGeneral.duration = 4f;
        receiveDmgCamSeqGeneral.minDuration = 0f;

        receiveDmgCamSeqBattleship = new CameraSequence();
        receiveDmgCamSeqBattleship.cameraStartPosition = new Vector3(4, 0.7f, 0f);
        receiveDmgCamSeqBattleship.cameraLookAtPosition = new Vector3(-1.9f, 0.2f, 1.6f);
        receiveDmgCamSeqBattleship.alwaysLookAt = true;
        receiveDmgCamSeqBattleship.isUsingPath = false;
        receiveDmgCamSeqBattleship.cameraEndPosition = new Vector3(3.2f, 0.5f, -1.5f);
        receiveDmgCamSeqBattleship.duration = 7f;
        receiveDmgCamSeqBattleship.minDuration = 0f;

        receiveDmgCamSeqCorvette = new CameraSequence();
        receiveDmgCamSeqCorvette.cameraStartPosition = new Vector3(2f, 0.2f, 3f);
        receiveDmgCamSeqCorvette.cameraLookAtPosition = new Vector3(0, 0, 0.1f);
        receiveDmgCamSeqCorvette.alwaysLookAt = true;
        receiveDmgCamSeqCorvette.isUsingPath = false;
        receiveDmgCamSeqCorvette.cameraEndPosition = new Vector3(3f, 0.2f, -3f);
        receiveDmgCamSeqCorvette.duration = 4f;
        receiveDmgCamSeqCorvette.minDuration = 0f;
    }

    /// <summary>
    /// Jumps the main camera to the start pose and tweens it to the end, through any waypoints. The
    /// coroutine only waits minDuration, so with minDuration 0 it finishes on its first step while
    /// the tween keeps running for the full duration.
    /// </summary>
    private IEnumerator PlayCameraSequence(ShipCombat c, CameraSequence seq) {
        if (c == null || seq == null) {
            yield break;
        }

        // Stops any earlier camera tween so it can't override the jump to the start position.
        iTween.Stop(Camera.main.gameObject);

        float elapsedTime = 0f;

        Camera.main.transform.position = ConvertCameraSequenceVector(c, seq.cameraStartPosition);
        Camera.main.transform.LookAt(ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));

        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");

        if (seq.isUsingPath && seq.listOfWayPoints != null && seq.listOfWayPoints.Length > 0) {
            int i = 0;
            // One extra element holds the end position after the waypoints.
            Vector3[] path = new Vector3[seq.listOfWayPoints.Length + 1]; 
            for (i = 0; i < seq.listOfWayPoints.Length; i++) {
                 path[i] = ConvertCameraSequenceVector(c, seq.listOfWayPoints[i]);
            }

            path[i] = ConvertCameraSequenceVector(c, seq.cameraEndPosition);
            tweenArgs.Add("path", path);
        } else {
            tweenArgs.Add("position", ConvertCameraSequenceVector(c, seq.cameraEndPosition));
        }

        if (seq.alwaysLookAt) {
            tweenArgs.Add("looktarget", ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));
            tweenArgs.Add("looktime", 0.1f);
        }

        tweenArgs.Add("time", seq.duration);
        iTween.MoveTo(Camera.main.gameObject, tweenArgs);

        // Sequences that hold the camera for a fixed time set minDuration to keep the task
        // collection waiting.
        while (elapsedTime < seq.minDuration) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator ConvertCameraSequenceVectorCoroutine(ShipCombat c, Vector3 seqVector) {
        yield break;
    }

    /// <summary>
    /// Turns a ship-local offset into world space: x along the ship's right, y along up, z along
    /// forward. x is mirrored for the non-team side. With (3, 0.7, 0.2), a team ship gets its
    /// position + 3·right + 0.7·up + 0.2·forward, and the other side gets −3·right.
    /// </summary>
    private Vector3 ConvertCameraSequenceVector(ShipCombat c, Vector3 seqVector) {
        Vector3 retVector = c.go.transform.position;
        int dirMod = 1; //SHip direction modifier
        if (!c.isTeam()) {
            dirMod = -1;
        }

        retVector += c.go.transform.right * seqVector.x * dirMod;
        retVector += c.go.transform.up * seqVector.y;
        retVector += c.go.transform.forward * seqVector.z;

        return retVector;
    }
    #endregion

    /// <summary>
    /// Lifts the ship clear of the line-up by charId·WEAPON_TRAVEL_DISTANCE + 40 on the world y
    /// axis, or lowers it by that much when isActiveShip is false. Each charId gets its own height.
    /// The offset is added to the current position, so a second call without a reset stacks it.
    /// </summary>
    private void PositionShipForCinematic(ShipCombat c, bool isActiveShip = true) {
        if (c == null) {
            return;
        }

        // Hides this ship's HP panel while it is out of place.
        ShowSingleHpPanel(c, false);

        float orgSpace = 40f;
        float extraSpace = WEAPON_TRAVEL_DISTANCE;
        float distance = c.charId * extraSpace + orgSpace;

        if (!isActiveShip) {
            distance *= -1;
        }

        c.go.transform.position += new Vector3(0, distance, 0);
    }

    /// <summary>
    /// Same move as PositionShipForCinematic, but it happens when the coroutine runs in its task
    /// collection, not when the sequence is built.
    /// </summary>
    private IEnumerator PositionShipForCinematicCoroutine(ShipCombat c, bool isActiveShip = true) {
        if (c == null) {
            yield break;
        }
        ShowSingleHpPanel(c, false);

        float orgSpace = 40f;
        float extraSpace = WEAPON_TRAVEL_DISTANCE;
        float distance = c.charId * extraSpace + orgSpace;

        if (!isActiveShip) {
            distance *= -1;
        }

        c.go.transform.position += new Vector3(0, distance, 0);
    }

    /// <summary>
    /// Ray Storm's own caster positioning: lifted as PositionShipForCinematic does, then turned to
    /// the world rotation that RayStormScript.StartSpin spins from, so the caster's camera shots
    /// (set in the ship's own axes) start from the pose of the spin. ResetAllShipPositions undoes both.
    /// </summary>
    private IEnumerator PositionShipForRaystorm(ShipCombat c, bool isActiveShip = true) {
        if (c == null) {
            yield break;
        }
        PositionShipForCinematic(c, isActiveShip);
        // Rotation is set after the lift and does not change the offset itself.
        c.go.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Starts the repair special on the attacker side. For another target it queues the attacker's
    /// beam and a 2.5 s camera move (held at least 2 s), plays the indicator, and lowers the
    /// target. For a self-repair it only hides the indicator. The attacker is lifted immediately in
    /// both cases.
    /// </summary>
    private void EmergencyRepairStart(ParallelTaskCollection allAttackerSeq, ShipCombat c, ShipCombat t, bool isSelf) {
        if (!isSelf) {
            allAttackerSeq.Add(HardcodedHealingBeam(c));

            CameraSequence camSeqRepair = new CameraSequence();

            camSeqRepair.cameraStartPosition = new Vector3(1f, 0.5f, 3f);
            camSeqRepair.cameraLookAtPosition = new Vector3(0, 0, 0);
            camSeqRepair.alwaysLookAt = true;
            camSeqRepair.isUsingPath = false;
            camSeqRepair.cameraEndPosition = new Vector3(1f, 0.5f, 2f);
            camSeqRepair.duration = 2.5f;
            camSeqRepair.minDuration = 2f;
            allAttackerSeq.Add(PlayCameraSequence(c, camSeqRepair));
            AnimateAttackIndicator(c, t);

            PositionShipForCinematic(t, false);
        } else {
            ShowAttackIndicator(false, c.isTeam());
        }

        PositionShipForCinematic(c);
    }

    /// <summary>
    /// Builds the receiving side: the camera focus runs in parallel with a serial beam-hit followed
    /// by a 0.5 s pause, so the collection lasts at least as long as the hit and the pause.
    /// </summary>
    private void EmergencyRepairDef(ParallelTaskCollection seq, ShipCombat c, ShipCombat t, bool isSelf, bool isTeam) {
        ParallelTaskCollection seqDamage = new ParallelTaskCollection();
        SerialTaskCollection seqHealBeamHit = new SerialTaskCollection();

        seqHealBeamHit.Add(HardcodedHealingBeamHitTarget(t, isSelf));
        seqHealBeamHit.Add(DelayCoroutine(0.5f));

        seqDamage.Add(CameraOnReceiveDamage(t, isTeam));
        seqDamage.Add(seqHealBeamHit);

        seq.Add(seqDamage);
    }

    /// <summary>
    /// Resolves the repair special into queued tasks. It picks a target, works out the heal amount,
    /// applies it to the ship's stats at once, and queues the beam, the bar animation, the popup
    /// and the position and camera resets on the action sequence.
    /// </summary>
    private void ProcessEmergencyRepair(ActionSeqData seqData) {
        if (seqData == null || seqData.activeShip == null) {
            return;
        }

        ShipCombat attacker = seqData.activeShip;
        ShipCombat target = attacker.target;

        // An invalid target is replaced with the result of GetSingleTargetLeastHp for the negated
        // team flag. If that is invalid too, nothing is queued.
        if (!IsValidTarget(target)) {
            target = GetSingleTargetLeastHp(!attacker.isTeam());
        }

        if (!IsValidTarget(target)) {
            return;
        }

        bool isSelfTarget = attacker == target;

        ParallelTaskCollection mainSeq = new ParallelTaskCollection();
        SerialTaskCollection mainAttackSeq = new SerialTaskCollection();

        if (!isSelfTarget) {
            seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(attacker, target, 0.8f));
        }

        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(attacker));

        float targetHp = 0f;
        float targetShield = 0f;
        bool isGreen = true;

        // Each special id has its own formula: 147 gives 200 + power·15, so power 10 heals 350 HP.
        // 150 gives both HP and shield, 500 + power·WEAPON_TRAVEL_DISTANCE, and uses the blue
        // effects. 90 gives 500 + power·25. Any other id heals 0.
        if (attacker.ship.special != null) {
            switch (attacker.ship.special.id) {
            case 147 : //Emergency Repairs
                targetHp = 200 + attacker.power * 15;  
                break;
            case 150 : //Salvage Ops
                targetHp = 500 + attacker.power * WEAPON_TRAVEL_DISTANCE;
                targetShield = 500 + attacker.power * WEAPON_TRAVEL_DISTANCE;
                isGreen = false;
                break;
            case 90 : //ARMORCUT
                targetHp = 500 + attacker.power * 25;
                break;
            default :
                break;
            }
        }

        CameraSequence camSeqRepair;
        if (!isSelfTarget) {
            seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target));
            mainSeq.Add(HardcodedHealingBeam(attacker, isGreen));
            camSeqRepair = new CameraSequence();
            camSeqRepair.cameraStartPosition = new Vector3(1f, 0.5f, 3f);
            camSeqRepair.cameraLookAtPosition = new Vector3(0, 0, 0);
            camSeqRepair.alwaysLookAt = true;
            camSeqRepair.isUsingPath = false;
            camSeqRepair.cameraEndPosition = new Vector3(1f, 0.5f, 2f);
            camSeqRepair.duration = 2.5f;
            camSeqRepair.minDuration = 2f;
            mainSeq.Add(PlayCameraSequence(attacker, camSeqRepair));
        }

        mainSeq.Add(DisplayDamageInfoCoroutine(attacker.ShipSpecialName, attacker.ShipSpecialIconName, Utils.TextureType.Skill, 0f));

        // The target's heal multiplier is applied before truncating to int, so 350 × 1.5 gives
        // 525.
        targetHp *= target.multiplierHealHp;

        int hpAmount = (int)targetHp;

        float shipHpStart = target.hp;
        // Healing is a negative receiveDamage. The gain is measured from the change in hp, so the
        // bar moves by what actually changed, which may differ from hpAmount.
        target.receiveDamage(-hpAmount);
        float shipHpTaken = target.hp - shipHpStart;

        ParallelTaskCollection seqDamage = new ParallelTaskCollection();
        SerialTaskCollection seqHealBeamHit = new SerialTaskCollection();

        seqHealBeamHit.Add(HardcodedHealingBeamHitTarget(target, isSelfTarget, isGreen));
        // The negated gain goes to UpdateHPBar, which subtracts, so the bar rises by shipHpTaken.
        seqHealBeamHit.Add(UpdateHPBar(target, -shipHpTaken));

        // Shield is only restored for specials that grant it and ships that have a shield. The bar
        // is queued only if the value really changed, and it gets start minus new, which is
        // negative for a gain, like the HP call.
        if (targetShield != 0 && target.shieldHpMax > 0) {
            float shieldHpStart = target.shieldHp;
            target.HealShield(targetShield, true);
            if (shieldHpStart != target.shieldHp) {
                seqHealBeamHit.Add(UpdateShieldBar(target, shieldHpStart - target.shieldHp, String.Empty));
            }
        }

        seqHealBeamHit.Add(DelayCoroutine(0.5f));

        seqDamage.Add(CameraOnReceiveDamage(target, target.isTeam()));
        seqDamage.Add(seqHealBeamHit);

        mainAttackSeq.Add(seqDamage);

        // The popup and the panel both show hpAmount, the full amount granted, not the measured
        // gain.
        string popupText = hpAmount.ToString("N0");

        seqData.GetSeqPostAction().Add(CreatePopupTextCouroutine(target, popupText, 1f, PopupTextColorGreenTop, PopupTextColorGreenBottom));
        // This runs while the sequence is being built, so entry 0's number is set before the
        // queued panel entry is shown.
        UpdateDisplayDamage(0, hpAmount, String.Empty, PopupTextColorGreenTop, PopupTextColorGreenTop);

        if (mainSeq.registeredTasks > 0) {
            seqData.GetSeqAction().Add(mainSeq);
        }

        seqData.GetSeqAction().Add(mainAttackSeq);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        // Both handlers undo the lifts and the camera moves once the action sequence completes.
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Fires the attacker's outgoing beam. The muzzle position is captured before the 0.5 s wait,
    /// then the muzzle flash, the sound and a beam flying WEAPON_TRAVEL_DISTANCE forward in 0.5 s
    /// are spawned. isGreen picks the green or blue assets. The coroutine ends once the tween
    /// starts and does not wait for the beam.
    /// </summary>
    private IEnumerator HardcodedHealingBeam(ShipCombat c, bool isGreen = true) {
        if (c == null) {
            yield break;
        }

        Vector3 spawnPosition = c.go.transform.position;
        spawnPosition += c.go.transform.forward * 0.5f;

        Vector3 targetPosition = c.go.transform.position;
        targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;

        float elapsedTime = 0f;

        while (elapsedTime < 0.5) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        GameObject healFx = isGreen ?
            CombatUIUtil.current.GetFxObject("fx_LaserOnShootGreen", spawnPosition, c.go.transform.rotation) :
            CombatUIUtil.current.GetFxObject("fx_BlueLaserFire", spawnPosition, c.go.transform.rotation);
        healFx.SetActive(true);
        AudioManager.current.play_sfx("sfx_repair_laser", false);

        GameObject beam = isGreen ?
            CombatUIUtil.current.GetFxObject("fx_GreenHealBeam", spawnPosition, c.go.transform.rotation) :
            CombatUIUtil.current.GetFxObject("fx_BlueHealBeam", spawnPosition, c.go.transform.rotation);
        beam.SetActive(true);

        ProjectilePrefabScript projectileScript = beam.GetComponentInChildren<ProjectilePrefabScript>();
        if (projectileScript != null) {
            // The pooled projectile is reset and set to ignore shields, so no shield-impact
            // handling is applied to the heal beam.
            projectileScript.ResetProjectile();
            projectileScript.ignoreShield = true;
            projectileScript.IsTargetingSpecificShip = true;
        }

        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
        tweenArgs.Add("time", 0.5f);
        iTween.MoveTo(beam, tweenArgs);
    }

    /// <summary>
    /// Plays the heal landing on the target. For another ship, a beam flies in over 0.5 s from 7
    /// units behind and WEAPON_TRAVEL_DISTANCE to the side (mirrored by team), and the coroutine
    /// waits for it. A self-heal skips the beam. Particles and the repair sound then play at the
    /// ship.
    /// </summary>
    private IEnumerator HardcodedHealingBeamHitTarget(ShipCombat c, bool isSelf = false, bool isGreen = true) {
        if (c == null) {
            yield break;
        }

        int directionModifier = c.isTeam() ? 1 : -1;

        if (!isSelf) {
            Vector3 spawnPosition = c.go.transform.position;
            spawnPosition += c.go.transform.forward * -7f;
            spawnPosition += c.go.transform.right * WEAPON_TRAVEL_DISTANCE * directionModifier;

            GameObject beam = isGreen ?
                CombatUIUtil.current.GetFxObject("fx_GreenHealBeam", spawnPosition, c.go.transform.rotation) :
                CombatUIUtil.current.GetFxObject("fx_BlueHealBeam", spawnPosition, c.go.transform.rotation);
            beam.SetActive(true);

            ProjectilePrefabScript projectileScript = beam.GetComponentInChildren<ProjectilePrefabScript>();
            if (projectileScript != null) {
                projectileScript.ResetProjectile();
                projectileScript.ignoreShield = true;
                projectileScript.IsTargetingSpecificShip = true;
            }

            Hashtable tweenArgs = new Hashtable();
            tweenArgs.Add("easeType", "linear");
            tweenArgs.Add("position", c.go.transform.position);
            tweenArgs.Add("time", 0.5f);
            iTween.MoveTo(beam, tweenArgs);

            float elapsedTime = 0f;

            // The wait matches the 0.5 s tween, so the particles appear as the beam arrives.
            while (elapsedTime < 0.5) {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        GameObject healEffect = isGreen ?
            CombatUIUtil.current.GetFxObject("fx_HealParticles", c.go.transform.position, c.go.transform.rotation) :
            CombatUIUtil.current.GetFxObject("fx_HealParticlesBlue", c.go.transform.position, c.go.transform.rotation);
        
        healEffect.SetActive(true);
        AudioManager.current.play_sfx("sfx_repairs", false);
        yield break;
    }
}
