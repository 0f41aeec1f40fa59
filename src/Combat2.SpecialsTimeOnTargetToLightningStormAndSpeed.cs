/*
 * Builds the queued sequences for four ship special attacks. Three of them hit every valid ship on
 * the opposing side, every live ship in the target's column, or the single lowest-HP enemy. Each
 * Process method applies damage to the ships at once through the combat helpers, takes the shield
 * and hull loss from before and after snapshots, and queues the matching animation into the phases
 * of the ActionSeqData it is given: start turn, action and post action. Camera moves and fighter
 * or mecha effects go into the action phase, popups, bars and explosions into the post action
 * phase, and onComplete handlers reset ship positions, camera and panels and end the turn. The
 * coroutines below them time sounds, iTween moves and effects with scaled Time.deltaTime. The last
 * methods read and write the combat speed, the more-options panel and the autoplay flag, two of
 * them stored in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour
{
    #region ShipSpecial
    /// <summary>
    /// Hits every valid ship on the side opposing the active ship for 15% of the attacker's hpMax
    /// as physical damage. For example, hpMax 4000 gives a base of 600 per target before
    /// ProcessShipDamage adjusts it. Returns without queuing anything when there is no active ship,
    /// no opposing array or no valid target.
    /// </summary>
    void ProcessTimeOnTarget(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat c = seqData.activeShip;
        ShipCombat t;

        List<ShipCombat> targets = new List<ShipCombat>();
        // A ship whose isTeam() is true attacks rightChars, and any other ship attacks leftChars.
        ShipCombat[] battleField = c.isTeam() ? rightChars : leftChars;
        if(battleField == null) return;
        for(int i = 0; i < battleField.Length; i++)
        {
            if(IsValidTarget(battleField[i]))
            {
                targets.Add(battleField[i]);
            }
        }
        // Nothing has been queued yet at this point, so returning here leaves seqData untouched.
        if(targets.Count == 0) return;

        // launchTasks holds the attacker's camera and fighter launch and targetTasks holds the
        // first target's cinematic. Each is a parallel collection, so the tasks inside it run
        // together.
        ParallelTaskCollection launchTasks = new ParallelTaskCollection();
        ParallelTaskCollection targetTasks = new ParallelTaskCollection();

        int damageType = (int)Weapon.DamageType.Physical;
        float hpMaxDamageRatio = 0.15f; //15%
        float baseDamage = c.hpMax * hpMaxDamageRatio;
        int totalDamage = 0;

        CameraSequence seq;
        seq = new CameraSequence();
        seq.cameraStartPosition = new Vector3(0.7f, -0.2f, 1.073f);
        seq.cameraLookAtPosition = new Vector3(0, -0.15f, 0.14f);
        seq.alwaysLookAt = false;
        seq.isUsingPath = false;
        seq.cameraEndPosition = new Vector3(0.744f, 0, 2.128f);
        seq.duration = 3.2f;
        seq.minDuration = 3.2f;

        // The attacker is positioned by a task added to the action phase before launchTasks is
        // added, so the positioning task comes first in that phase's list.
        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c, true));
        launchTasks.Add(PlayCameraSequence(c, seq));
        launchTasks.Add(HardcodedFighterLaunch(c, seqData));

        for (int i = 0; i < targets.Count; i++)
        {
            t = targets[i];
            // Shield and hull are snapshotted before ProcessShipDamage, because that call changes
            // the ship at once and the drains below are the difference.
            float shieldHp = t.shieldHp;
            float hp = t.hp;
            // Damage is applied here, while the queued animations only show it later. Game state
            // is already final when the sequence starts.
            float damage = ProcessShipDamage(baseDamage, damageType, c, t);
            totalDamage += (int)damage;

            // Only the first target gets a positioning, camera and fighter-attack cinematic. The
            // other targets only get popups and bar updates.
            if (i == 0)
            {

                seq = new CameraSequence();
                seq.cameraStartPosition = new Vector3(0.5f, -0.3f, 1.8f);
                seq.cameraLookAtPosition = new Vector3(0, 0.2f, 0.3f);
                seq.alwaysLookAt = true;
                seq.isUsingPath = false;
                seq.cameraEndPosition = new Vector3(1.8f, 1f, -1.7f);
                seq.duration = 6.2f;
                seq.minDuration = 3.2f;

                seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
                targetTasks.Add(PlayCameraSequence(t, seq));
                targetTasks.Add(HardcodedFighterAttack(t, seqData, false));
            }

            // Each target gets its own serial chain so its shield bar, then hull bar, then any
            // explosion play in order. Every chain goes into the post action phase.
            SerialTaskCollection sequence_stc = new SerialTaskCollection();

            int shieldDrain = (int)(shieldHp - t.shieldHp);
            int hullDrain = (int)(hp - t.hp);
            // The hull popup gets the truncated damage minus the shield drain, while the HP bar
            // below uses the measured hull loss.
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t,
                                            shieldDrain,
                                            (int)damage - shieldDrain, 0.4f);

            sequence_stc.Add(UpdateShieldBar(t, shieldDrain, string.Empty));
            sequence_stc.Add(UpdateHPBar(t, hullDrain));
            // IsScheduledToExplode is set now, when the ship's hp is known to be zero or less,
            // while the explosion itself only runs when the post action chain reaches it.
            if (t.hp <= 0)
            {
                t.IsScheduledToExplode = true;
                sequence_stc.Add(ExplodeShip(t));
            }
            seqData.GetSeqPostAction().Add(sequence_stc);

        }

        launchTasks.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName,
                                            c.ShipSpecialIconName,
                                            Utils.TextureType.Skill));
        Color32 styleColor = PopupTextColorRedTop;
        // totalDamage is the sum of the truncated damage over all targets. It is shown as one total in the
        // damage panel.
        UpdateDisplayDamage(0, totalDamage, string.Empty, styleColor, styleColor);

        // The action phase receives both positioning tasks, then launch, then target cinematics,
        // then a one-second pause.
        seqData.GetSeqAction().Add(launchTasks);
        seqData.GetSeqAction().Add(targetTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        // Positions, camera and HP panel are restored when the action phase completes. Turn end
        // and damage-panel reset wait for the post action phase.
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        seqData.GetSeqAction().onComplete += () => ShowHpPanel(true);
        seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
        seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
    }

    /// <summary>
    /// Hits every live ship in one column of the opposing formation grid for 25% of the attacker's
    /// hpMax as explosive damage. For example, hpMax 2000 gives a base of 500 per ship.
    /// </summary>
    void ProcessBombingRun(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat c = seqData.activeShip;
        ShipCombat t = null;

        // When the stored target is no longer valid, the method tries another ship in that
        // target's column, then any single target for the attacker. It returns if both fail.
        if (!IsValidTarget(c.target))
        {
            if (c.target != null) t = GetSingleTarget(c.target.col);
            if (t == null) t = GetSingleTarget(c);
        }
        else
        {
            t = c.target;
        }
        if (t == null) return;

        /*
         *             c.target
         *             | 2 |
         *             | 1 |
         *             | 0 |
         *              cols 
         * 
         */

        bool isTeam = c.isTeam();
        ShipCombat[,] formation;
        List<ShipCombat> targets = new List<ShipCombat>();
        ShipCombat st = null;
        // A team ship strikes rightFormationGrid, and any other ship strikes leftFormationGrid.
        if (isTeam)
        {
            formation = rightFormationGrid;
        }
        else
        {
            formation = leftFormationGrid;
        }
        // Every row from 0 to MAX_ROW - 1 in the target's column is collected. The check here is
        // only null and deactivated, not IsValidTarget.
        for (int i = 0; i < MAX_ROW; i++)
        {
            st = formation[i, t.col];
            if (st != null && !st.deactivated)
            {
                targets.Add(st);
            }

        }

        if (targets.Count == 0) return;

        // The attack indicator animation from attacker to the chosen target is queued in the start
        // turn phase with a 0.8 argument.
        seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f));

        ParallelTaskCollection launchTasks = new ParallelTaskCollection();
        ParallelTaskCollection targetTasks = new ParallelTaskCollection();

        int damageType = (int)Weapon.DamageType.Explosive;
        float hpMaxDamageRatio = 0.25f; // 25%
        float baseDamage = c.hpMax * hpMaxDamageRatio;
        int totalDamage = 0;

        CameraSequence seq;
        seq = new CameraSequence();
        seq.cameraStartPosition = new Vector3(0.7f, -0.2f, 1.073f);
        seq.cameraLookAtPosition = new Vector3(0, -0.15f, 0.14f);
        seq.alwaysLookAt = false;
        seq.isUsingPath = false;
        seq.cameraEndPosition = new Vector3(0.744f, 0, 2.128f);
        seq.duration = 3.2f;
        seq.minDuration = 3.2f;

        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c, true));
        launchTasks.Add(PlayCameraSequence(c, seq));
        // Unlike the all-targets special, this uses HardcodedFighterLaunch2 and passes true to
        // HardcodedFighterAttack below.
        launchTasks.Add(HardcodedFighterLaunch2(c, seqData));

        for (int i = 0; i < targets.Count; i++)
        {

            // t1 is the ship being damaged in this pass. t stays the chosen column target.
            ShipCombat t1 = targets[i];
            float shieldHp = t1.shieldHp;
            float hp = t1.hp;
            float damage = ProcessShipDamage(baseDamage, damageType, c, t1);

            totalDamage += (int)damage;

            if (i == 0)
            {

                seq = new CameraSequence();
                seq.cameraStartPosition = new Vector3(-3.33f, 1.73f, 0.73f);
                seq.cameraLookAtPosition = new Vector3(0.009f, -0.71f, -0.34f);
                seq.alwaysLookAt = true;
                seq.isUsingPath = false;
                seq.cameraEndPosition = new Vector3(0.28f, 1.98f, 1.05f);
                seq.duration = 6.2f;
                seq.minDuration = 3.2f;

                seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t1, false));
                targetTasks.Add(PlayCameraSequence(t1, seq));
                targetTasks.Add(HardcodedFighterAttack(t1, seqData, true));
            }

            SerialTaskCollection sequence_stc = new SerialTaskCollection();

            // Drains come from the snapshots taken before ProcessShipDamage changed t1, as in the
            // special above.
            int shieldDrain = (int)(shieldHp - t1.shieldHp);
            int hullDrain = (int)(hp - t1.hp);
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t1,
                                            shieldDrain,
                                            (int)damage - shieldDrain, 0.4f);

            sequence_stc.Add(UpdateShieldBar(t1, shieldDrain, string.Empty));
            sequence_stc.Add(UpdateHPBar(t1, hullDrain));
            if (t1.hp <= 0)
            {
                t1.IsScheduledToExplode = true;
                sequence_stc.Add(ExplodeShip(t1));
            }
            seqData.GetSeqPostAction().Add(sequence_stc);

        }

        launchTasks.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName,
                                            c.ShipSpecialIconName,
                                            Utils.TextureType.Skill));

        Color32 styleColor = PopupTextColorRedTop;
        // The damage panel is updated now with the truncated sum over the column, and it is
        // cleared by ResetDamageInfoPanel when the post action phase completes.
        UpdateDisplayDamage(0, totalDamage, string.Empty, styleColor, styleColor);
        
        seqData.GetSeqAction().Add(launchTasks);
        seqData.GetSeqAction().Add(targetTasks);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
        seqData.GetSeqAction().onComplete += () => ShowHpPanel(true);
        seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
        seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
    }

    /// <summary>
    /// Rams the opposing ship with the least HP. Damage is 1000 plus 30 per point of attacker
    /// power, not a share of hpMax. A mecha helper object is attached to the attacker for melee
    /// weapons, trails and explosions, and the helper's script is destroyed again through
    /// EndMechaSpecial.
    /// </summary>
    void processMeteorDrive(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat c = seqData.activeShip;
        ShipCombat t = GetSingleTargetLeastHp(c.isTeam());

        // Returns before anything is instantiated or queued if no valid lowest-HP target exists.
        if (!IsValidTarget(t)) return;

        seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t, 0.8f));

        // The modifier mirrors the side offset below. Team ships use +1 and others -1.
        int directionModifier = !c.isTeam() ? -1 : 1;

        //Load helper obj to rotate this ship/prefabscript and give us a new parent
        GameObject mechaSpecialGO = Instantiate(Resources.Load("Ships/MechaSpecialHelper"), c.go.transform.position, c.go.transform.rotation) as GameObject;
        // Parenting the helper under the attacker makes it follow the attacker's moves during the
        // cinematic.
        mechaSpecialGO.transform.parent = c.go.transform;

        //Get script
        MechaSpecialScript script = mechaSpecialGO.GetComponentInChildren<MechaSpecialScript>();

        //Get Mecha prefabscript
        MechaPrefabScript mps = c.go.GetComponentInChildren<MechaPrefabScript>();

        if (script != null)
        {
            script.parentShip = c.go;
            script.targetShip = t.go;

            //Set FX for explosions
            script.fxExplosionName = "fx_Explosion1";
            script.sfxExplosionName = "explosion";
        }

        // This setup runs only after the start turn phase finishes. It places the target
        // WEAPON_TRAVEL_DISTANCE ahead of the attacker and 1 unit to its side, where the camera
        // sequence below looks.
        seqData.GetSeqStartTurn().onComplete += () =>
        {
            PositionShipForCinematic(c, true);
            t.go.transform.position = c.go.transform.position + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE + c.go.transform.right * 1f * directionModifier;

            if(mps != null && mps.AllThrustersHolder != null)
            {
                mps.AllThrustersHolder.SetActive(false);
                // This tilt is undone by the negative rotation in the action phase's onComplete
                // handler.
                c.shipGo.transform.Rotate(mps.CutsceneRotationOffset.x, 0f, 0f);
            }
            script.ShowMeleeWeapons(true);
            script.ShowWeaponTrails(false);
        };

        ParallelTaskCollection attack_pt = new ParallelTaskCollection();
        SerialTaskCollection damage_stc = new SerialTaskCollection();
        CameraSequence seq;

        seq = new CameraSequence();
        seq.cameraStartPosition = new Vector3(0.65f, 0.3f, -1.2f);
        seq.cameraLookAtPosition = new Vector3(0, 0, WEAPON_TRAVEL_DISTANCE);
        seq.alwaysLookAt = true;
        seq.isUsingPath = false;
        seq.cameraEndPosition = new Vector3(0.65f, 0.2f, -1.2f);
        seq.duration = 3f;
        seq.minDuration = 1.7f;

        attack_pt.Add(PlayCameraSequence(c, seq));
        attack_pt.Add(HardcodedMeteorDriveFire(c, t));
        attack_pt.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName,
                                            c.ShipSpecialIconName,
                                            Utils.TextureType.Skill, 0.5F));

        // For example, power 10 gives 1300. When the target has no shield, the base is doubled to
        // 2600 before CalculateDmg.
        float baseDamage = 1000f + c.power * 30; //based on power, not percentage
        float damage = 0;
        int damageType = (int)Weapon.DamageType.Physical;
        int shieldDrained = 0;
        int damageTotal = 0;
        int currentTargetShields = (int)t.shieldHp;
        // With shields up, CalculateDmgAfterShield gives the damage that remains after the shield,
        // and the drained shield is measured from the snapshot in currentTargetShields.
        if (t.shieldHp > 0)
        {
            damage = CombatUtil.CalculateDmgAfterShield(baseDamage, damageType, t);
            shieldDrained = currentTargetShields - (int)t.shieldHp;
        }
        else
        {
            damage = baseDamage + (baseDamage);
        }

        // A zero result, for example when the shield took all of it, skips the hull hit, and
        // damageTotal stays 0.
        if (damage != 0)
        {
            damage = CombatUtil.CalculateDmg(damage, damageType, c, t);
            // The hull damage is rounded to the nearest whole number before receiveDamage, so
            // popups, the HP bar and the panel all use the same whole value.
            damageTotal = CombatUtil.toNearestInt(damage);
            t.receiveDamage(damageTotal);
        }

        CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t,
                                        shieldDrained,
                                        damageTotal, 0.4f);
        seqData.GetSeqPostAction().Add(UpdateShieldBar(t, shieldDrained, string.Empty));
        seqData.GetSeqPostAction().Add(UpdateHPBar(t, damageTotal));

        ParallelTaskCollection combat_ptc = new ParallelTaskCollection();
        SerialTaskCollection combat_stc = new SerialTaskCollection();

        Color32 styleColor = GetDamageEffectivenessColor(damageType, t);
        // The panel shows shield and hull loss added together, coloured by how effective the
        // damage type is against this target.
        combat_stc.Add(UpdateDisplayDamageCoroutine(0, shieldDrained + damageTotal, string.Empty, styleColor, styleColor));
        combat_stc.Add(HardcodedMeteorDriveCameraSequence(c, t));
        // A destroyed target gets the ship explosion. Otherwise the helper script plays its own
        // explosions after the camera cut.
        if (t.hp <= 0)
        {
            combat_stc.Add(ExplodeShip(t));
            t.IsScheduledToExplode = true;
        }
        else
        {
            combat_stc.Add(script.AddExplosions());
        }
        // The ending scene runs in parallel with the serial chain of panel update, camera cut and
        // explosion.
        combat_ptc.Add(HardcodedMeteorDriveEndingScene(c));
        combat_ptc.Add(combat_stc);

        damage_stc.Add(combat_ptc);

        // The action phase runs the ram, then the attack animation, then the damage cinematic,
        // then a one-second pause, in the order added.
        seqData.GetSeqAction().Add(attack_pt);
        // After the ram, the attacker is put back in cinematic position and its tween is stopped
        // so the next shots start from a known place.
        attack_pt.onComplete += () =>
        {
            PositionShipForCinematic(c, true);
            iTween.Stop(c.go);
        };

        //Play animation while playing posttrun damage
        ParallelTaskCollection animation_pst = new ParallelTaskCollection();
        CameraSequence attackCam = new CameraSequence();
        attackCam.cameraStartPosition = new Vector3(0f, 0.3f, 5.9f);
        attackCam.cameraLookAtPosition = new Vector3(0, 0, 0);
        attackCam.alwaysLookAt = true;
        attackCam.isUsingPath = false;
        attackCam.cameraEndPosition = new Vector3(0, 0, 0.9f);
        attackCam.duration = 1f;
        attackCam.minDuration = 1f;
        // The two whoosh sounds are offset by 0.5 and 0.65 seconds against the attack animation
        // and a one-second camera pull-in.
        animation_pst.Add(script.PlayAttackAnimation());
        animation_pst.Add(PlayMeteorDriveSoundFx(0.5f));
        animation_pst.Add(PlayMeteorDriveSoundFx(0.65f));
        animation_pst.Add(PlayCameraSequence(c, attackCam));
        seqData.GetSeqAction().Add(animation_pst);
        animation_pst.onComplete += () =>
        {
            script.ShowWeaponTrails(false);

            if (mps != null && mps.AllThrustersHolder != null)
            {
                mps.AllThrustersHolder.SetActive(false);
            }
        };

        seqData.GetSeqAction().Add(damage_stc);
        seqData.GetSeqAction().Add(DelayCoroutine(1f));
        // Ending the special destroys the helper script's object and restores thrusters and
        // rotation before positions and camera are reset by the handlers added next.
        seqData.GetSeqAction().onComplete += () =>
        {
            EndMechaSpecial(c);

            if (mps != null)
            {
                if (mps.UpperThrustersHolder != null)
                {
                    mps.UpperThrustersHolder.SetActive(false);
                }
                if (mps.LowerThrustersHolder != null)
                {
                    mps.LowerThrustersHolder.SetActive(true);
                }
                if (mps.AllThrustersHolder != null)
                {
                    mps.AllThrustersHolder.SetActive(true);
                }
                c.shipGo.transform.Rotate(-mps.CutsceneRotationOffset.x, 0f, 0f);
            }
        };
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition;
    }

    /// <summary>
    /// Waits for the given number of seconds in scaled time, then plays one whoosh sound. Combat
    /// speed therefore shortens the wait.
    /// </summary>
    IEnumerator PlayMeteorDriveSoundFx(float delay)
    {
        float elapsedTime = 0f;
        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        AudioManager.current.play_sfx("combat/ship_specials/sfx_electric_whoosh", false);
    }

    IEnumerator HardcodedMeteorDriveFire(ShipCombat c, ShipCombat t)
    {
        // With either ship missing, the coroutine ends at once and the caller's parallel
        // collection does not wait for it.
        if (c == null || t == null) yield break;

        GameObject rammer = c.go;
        GameObject ramTarget = t.go;
        iTween.Stop(rammer);
        iTween.Stop(ramTarget);

        // The target is turned a quarter turn by yaw, the way depending on the attacker's side, so
        // the 1-unit pull-back below follows its new forward direction.
        if (!c.isTeam())
        {
            ramTarget.transform.Rotate(0, -90, 0);
        }
        else
        {
            ramTarget.transform.Rotate(0, 90, 0);
        }

        //Pull ship back to signify attack charge up
        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "linear");
        tweenArgs.Add("position", ramTarget.transform.position + ramTarget.transform.forward * 1f);
        tweenArgs.Add("time", 2f);
        // This target move lasts 2 seconds and keeps going after the coroutine has already
        // finished.
        iTween.MoveTo(ramTarget, tweenArgs);

        float elapsedTime = 0f;
        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Thrusters on the rammer are switched on half a second in, before the forward push
        // starts.
        MechaPrefabScript script = rammer.GetComponentInChildren<MechaPrefabScript>();
        if (script != null)
        {
            if (script.UpperThrustersHolder != null)
            {
                script.UpperThrustersHolder.SetActive(true);
            }
            if (script.LowerThrustersHolder != null)
            {
                script.LowerThrustersHolder.SetActive(true);
            }
            if (script.AllThrustersHolder != null)
            {
                script.AllThrustersHolder.SetActive(true);
            }
        }

        //Push ship forward for Meteor Drive
        tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "easeOutCubic");
        // The rammer travels 9 units forward over 0.5 seconds after a 1-second tween delay. It
        // therefore starts about 1.5 seconds after the coroutine began.
        tweenArgs.Add("position", rammer.transform.position + rammer.transform.forward * 9f);
        tweenArgs.Add("time", 0.5f);
        tweenArgs.Add("delay", 1f);

        iTween.MoveTo(rammer, tweenArgs);


        elapsedTime = 0f;
        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // The booster sound plays as the push begins, about 1.5 seconds in, and the coroutine then
        // ends.
        AudioManager.current.play_sfx("combat/ship_specials/sfx_mecha_booster_whoosh", false);
    }

    /// <summary>
    /// Cuts to a view from the target. The attacker is placed at the offset (-2, 0, 0) that
    /// ConvertCameraSequenceVector gives for t, and it drifts 1.5 units forward over one second.
    /// The coroutine lasts as long as the camera sequence it yields.
    /// </summary>
    IEnumerator HardcodedMeteorDriveCameraSequence(ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null) yield break;

        // Any tweens still running from the ram are stopped first, so the new position is not
        // overwritten.
        iTween.Stop(c.go);
        iTween.Stop(t.go);

        PositionShipForCinematic(t, true);
        c.go.transform.position = ConvertCameraSequenceVector(t, new Vector3(-2f, 0f, 0f));

        CameraSequence seq = new CameraSequence();
        seq.cameraStartPosition = new Vector3(-5f, 0.1f, -0.3f);
        seq.cameraLookAtPosition = new Vector3(0, 0, 0);
        seq.alwaysLookAt = true;
        seq.isUsingPath = false;
        seq.cameraEndPosition = new Vector3(-5f, 0.1f, -0.3f);
        seq.duration = 1f;
        seq.minDuration = 1f;

        //animate ship
        Hashtable tweenArgs = new Hashtable();
        tweenArgs.Add("easeType", "easeOutQuart");
        tweenArgs.Add("position", c.go.transform.position + c.go.transform.forward * 1.5f);
        tweenArgs.Add("time", 1f);

        iTween.MoveTo(c.go, tweenArgs);

        yield return PlayCameraSequence(t, seq);
    }

    /// <summary>
    /// Stops the mecha helper's attack animation and destroys the GameObject that holds its
    /// MechaSpecialScript. It does nothing when the ship is null or has no such script under it.
    /// </summary>
    void EndMechaSpecial(ShipCombat c)
    {
        if(c == null)
        {
            return;
        }
        GameObject rammer = c.go;
        MechaSpecialScript scr = rammer.GetComponentInChildren<MechaSpecialScript>();
        if(scr == null)
        {
            return;
        }
        scr.StopAttackAnimation();
        if (scr.gameObject != null)
        {
            Destroy(scr.gameObject);
        }
    }

    /// <summary>
    /// Hits every valid opposing ship with energy damage of 300 plus 20 per point of attacker
    /// power. For example, power 10 gives 500. Unlike the other all-targets special, an empty
    /// target list does not return early, and the effects and turn end are still queued.
    /// </summary>
    void ProcessLightningStorm(ActionSeqData seqData)
    {
        if (seqData == null || seqData.activeShip == null) return;
        ShipCombat c = seqData.activeShip;
        ShipCombat t = null;
        bool isTeam = c.isTeam();

        List<ShipCombat> targets = new List<ShipCombat>();
        ShipCombat[] battleField = isTeam ? rightChars : leftChars;
        if (battleField == null) return;
        for (int i = 0; i < battleField.Length; i++)
        {
            if (IsValidTarget(battleField[i]))
            {
                targets.Add(battleField[i]);
            }
        }

        // The electric burst sound plays as soon as the start turn phase completes.
        seqData.GetSeqStartTurn().onComplete += () => AudioManager.current.play_sfx("combat/ship_specials/sfx_shipspecial_electricburst", false);
        ParallelTaskCollection lightningStormPt = new ParallelTaskCollection();
        SerialTaskCollection lightningStormStc = new SerialTaskCollection();

        CameraSequence seq;
        seq = new CameraSequence();
        seq.cameraStartPosition = new Vector3(0.7f, -0.2f, 1.073f);
        seq.cameraLookAtPosition = new Vector3(0, -0.15f, 0.14f);
        seq.alwaysLookAt = false;
        seq.isUsingPath = false;
        seq.cameraEndPosition = new Vector3(0.744f, 0, 2.128f);
        seq.duration = 3.2f;
        seq.minDuration = 3.2f;

        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c, true));
        lightningStormPt.Add(CameraOnShipFront(c, c.isTeam()));

        int damageType = (int)Weapon.DamageType.Energy;
        float baseDamage = 300f + c.power * 20;
        int totalDamage = 0;
        // This shield multiplier is written into the shared CombatSkill.multiplier dictionary
        // before the damage loop, and the value is still there after this method returns.
        CombatSkill.multiplier["DamageShield"] = 2f;
        for (int i = 0; i < targets.Count; i++)
        {
            t = targets[i];
            float shieldHp = t.shieldHp;
            float hp = t.hp;
            float damage = ProcessShipDamage(baseDamage, damageType, c, t);
            totalDamage += (int)damage;

            SerialTaskCollection sequence_stc = new SerialTaskCollection();

            // As in the other specials, the drains are measured against snapshots taken before
            // ProcessShipDamage changed the ship.
            int shieldDrain = (int)(shieldHp - t.shieldHp);
            int hullDrain = (int)(hp - t.hp);
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t,
                                            shieldDrain,
                                            (int)damage - shieldDrain, 0.4f);

            sequence_stc.Add(UpdateShieldBar(t, shieldDrain, string.Empty));
            sequence_stc.Add(UpdateHPBar(t, hullDrain));
            if (t.hp <= 0)
            {
                t.IsScheduledToExplode = true;
                sequence_stc.Add(ExplodeShip(t));
            }
            seqData.GetSeqPostAction().Add(sequence_stc);
        }


        lightningStormPt.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName,
                                            c.ShipSpecialIconName,
                                            Utils.TextureType.Skill));

        // The first shockwave uses the charge-up effect with no wait. The second, in the serial
        // collection, skips the charge-up and then waits one second.
        lightningStormPt.Add(HardcodedLightningStormShockwave(c, 0f));

        Color32 styleColor = PopupTextColorRedTop;
        UpdateDisplayDamage(0, totalDamage, string.Empty, styleColor, styleColor);
        // Positions and camera are reset when the parallel part ends, which is before the second
        // shockwave in lightningStormStc runs.
        lightningStormPt.onComplete += ResetAllShipPositions;
        lightningStormPt.onComplete += ResetCameraPosition;

        lightningStormStc.Add(HardcodedLightningStormShockwave(c, 1f, true));

        seqData.GetSeqAction().Add(lightningStormPt);
        seqData.GetSeqAction().Add(lightningStormStc);

        seqData.GetSeqAction().onComplete += () => ShowHpPanel(true);
        seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
        seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;

    }
    /// <summary>
    /// Spawns a lightning effect at the ship's position and rotation, then waits for delay seconds
    /// in scaled time. Without skipChargeUp it uses the charge-up explosion and plays the burst
    /// sound.
    /// </summary>
    IEnumerator HardcodedLightningStormShockwave(ShipCombat c, float delay = 0f, bool skipChargeUp = false)
    {
        if (c == null) yield break;

        GameObject spawn = c.go;
        GameObject effect;
        if (skipChargeUp)
        {
            effect = CombatUIUtil.current.GetFxObject("fx_LightningStormExplosionShockwave",
                                                      spawn.transform.position,
                                                      spawn.transform.rotation, 3f);
        }
        else
        {
            effect = CombatUIUtil.current.GetFxObject("fx_LightningStormExplosion",
                                                      spawn.transform.position,
                                                      spawn.transform.rotation, 3f);
            AudioManager.current.play_sfx("combat/ship_specials/sfx_shipspecial_electricburst");
        }
        // The effect is activated before the wait, so the delay only holds up whatever comes after
        // this coroutine in a serial collection.
        effect.SetActive(true);

        float elapsedTime = 0f;
        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Waits for delay in scaled time, then starts the fade as a separate coroutine. A caller that
    /// yields on this one resumes when the fade starts, not when it ends.
    /// </summary>
    System.Collections.IEnumerator FadeToWhite(float delay)
    {
        float elapsedTime = 0f;
        while (elapsedTime < delay)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(FadeToWhiteCouroutine());
    }

    /// <summary>
    /// Fades the white image from transparent to opaque over one second, then starts fading it back
    /// out. The coroutine returns without waiting for the fade-out, and the image is left active.
    /// </summary>
    System.Collections.IEnumerator FadeToWhiteCouroutine()
    {
        if (fadeWhiteImage != null)
        {
            CanvasRenderer cr = fadeWhiteImage.GetComponent<CanvasRenderer>();
            if (cr != null)
            {
                float fadeDuration = 1.0f;
                float elapsedTime = 0f;
                // Alpha is forced to 0 before the image is activated, so it never shows at full
                // white for a frame.
                cr.SetAlpha(0f);
                fadeWhiteImage.gameObject.SetActive(true);

                // The false argument makes the cross-fade follow Time.timeScale, in step with the
                // loop that measures the same second.
                fadeWhiteImage.CrossFadeAlpha(1f, fadeDuration, false);

                while (elapsedTime < fadeDuration)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                fadeWhiteImage.CrossFadeAlpha(0f, fadeDuration, false);
            }
        }
    }

    #endregion //END ShipSpecial   


    /// <summary>
    /// Reads the saved speed and floors it. A missing or out-of-range value becomes 1, so 0 becomes
    /// 1 and 2.7 becomes 2. The label shows that value, while Time.timeScale is set from
    /// CombatState.combatSpeed.
    /// </summary>
    void initCombatSpeed()
    {
        float f = Mathf.Floor(PlayerPrefs.GetFloat("combat_speed"));

        if (f > 3 || f < 1)
        {
            f = 1f;
        }

        Time.timeScale = CombatState.combatSpeed;

        if (combatSpeedLabel != null)
        {
            combatSpeedLabel.text = "x" + (Mathf.FloorToInt(f));
        }
    }

    /// <summary>
    /// Cycles the combat speed 1 to 2 to 3 and back to 1. A missing pref reads as 0, steps to 1,
    /// and stays 1. The value is saved, copied to CombatState and applied to Time.timeScale, so
    /// every coroutine above that counts Time.deltaTime runs faster.
    /// </summary>
    public void ToggleCombatSpeed()
    {
        ResetScreenSleepTimeoutCoroutine();

        float f = Mathf.Floor(PlayerPrefs.GetFloat("combat_speed"));

        f++;
        if (f > 3 || f < 1)
        {
            f = 1f;
        }

        PlayerPrefs.SetFloat("combat_speed", f);
        CombatState.combatSpeed = f;
        Time.timeScale = CombatState.combatSpeed;

        if (combatSpeedLabel != null)
        {
            combatSpeedLabel.text = "x" + (Mathf.FloorToInt(f));
        }

        AudioManager.current.play_sfx("UI/sfx_ui_click");
    }

    /// <summary>
    /// Flips the panel flag and plays the slide-in or slide-out animation on layer 0 from
    /// normalized time 0. Toggling quickly therefore restarts the clip rather than continuing it.
    /// </summary>
    public void ToggleMoreOptions()
    {
        ResetScreenSleepTimeoutCoroutine();
        isShowingMoreOptions = !isShowingMoreOptions;

        if (isShowingMoreOptions)
        {
            MoreOptionsAnimator.Play("MoreOptionsSlideIn", 0, 0f);
            AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        }
        else
        {
            MoreOptionsAnimator.Play("MoreOptionsSlideOut", 0, 0f);
            AudioManager.current.play_sfx("UI/sfx_ui_menu_back");
        }
    }


    /// <summary>
    /// Any nonzero "autoplay" pref, default 0, turns autoplay on. When it is on, the On icon is
    /// hidden and the Off icon is shown, and when it is off the reverse holds.
    /// </summary>
    void initAutoPlaySettings()
    {
        this.isAutoPlayFlg = PlayerPrefs.GetInt("autoplay", 0) == 0 ? false : true;
        if (this.isAutoPlayFlg)
        {
            toggleAutoPlayIcoOn.gameObject.SetActive(false);
            toggleAutoPlayIcoOff.gameObject.SetActive(true);
        }
        else
        {
            toggleAutoPlayIcoOn.gameObject.SetActive(true);
            toggleAutoPlayIcoOff.gameObject.SetActive(false);
        }
    }
}
