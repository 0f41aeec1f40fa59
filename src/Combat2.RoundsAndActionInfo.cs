/*
 * Turns one attack round's per-weapon results into timed task chains and keeps the combat UI state
 * around those chains. playCombatSingleRound builds the full cutscene: it positions both ships,
 * runs camera, turret and weapon-fire tasks in parallel, then impacts, shield and hull bars and an
 * optional explosion, and puts damage popups in the post-action collection.
 * playCombatSingleRoundQuick builds a shorter chain without cameras or bars. Both read the weapon
 * list in the same pass: they sum damage by weapon kind and keep only the first weapon of each
 * kind for visuals. ComputeAIAction picks an action and passes it to QueueNextShipAction, which
 * resets the action bar and icon, while ShowActionInfo fills the action panel.
 * isAwaitingBasicAtkCutscene is set when the full chain is built and cleared only when its
 * post-action collection completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour {

    // PlayCutscene theatrics
    private void playCombatSingleRound(CombatSingleRound combatSingle, ActionSeqData seqData) {
        // validate data exist
        if (combatSingle == null) return;
        // The full cutscene needs at least one weapon entry, while the quick variant below accepts
        // an empty list and then only checks for an explosion.
        if (combatSingle.weapList == null || combatSingle.weapList.Count == 0) return;
        if (seqData == null) return;

        ShipCombat attacker = combatSingle.c;
        ShipCombat target = combatSingle.t;
        // The side decides camera framing and turret direction: player-team attackers aim turrets
        // diagonally right, all others diagonally left.
        bool isPlayerTeamFlg = attacker.charType == "player";
        // Cleared by the post-action onComplete added at the end.
        isAwaitingBasicAtkCutscene = true;

        // first move the ships into position
        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(attacker, true));
        // Both positioning tasks are added to the action collection before any attack tasks, so
        // the camera and fire tasks added later come after them in that collection.
        seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));

        // attackP holds weapon-name display, camera and turret or fire tasks side by side.
        // receiveDmg is serial: parallel impacts, then shield bar, hull bar and optional
        // explosion. weaponTravelP runs the target camera alongside receiveDmg.
        ParallelTaskCollection attackP = new ParallelTaskCollection();
        ParallelTaskCollection weaponFireP = new ParallelTaskCollection();
        ParallelTaskCollection receiveDmgP = new ParallelTaskCollection();
        SerialTaskCollection receiveDmg = new SerialTaskCollection();
        ParallelTaskCollection weaponTravelP = new ParallelTaskCollection();
        SerialTaskCollection weaponTravel = new SerialTaskCollection();

        // Each "Weapon" flag records that any Physical or Energy weapon appeared. Each "Dmg" flag
        // looks only at whether the first kept weapon of its kind did shield damage. Later weapons
        // of that kind never change it.
        bool laserBeamObtainedFlg = false;
        bool kineticProjectileObtainedFlg = false;
        bool physicalWeaponObtainedFlg = false;
        bool energyWeaponObtainedFlg = false;
        bool physicalDmgObtainedFlg = false;
        bool energyDmgObtainedFlg = false;
        bool overloadDmgObtainedFlg = false;
        Weapon laserBeamWeapon = null;
        Weapon kineticProjectileWeapon = null;
        Weapon ballisticProjectileWeapon = null;
        // totalShieldDmg and totalShipDmg cover every weapon and drive the bars. The other three
        // sums split shield+ship damage by visual kind: beam, hypervelocity and explosive. For
        // example, two beams hitting for 30+0 and 0+0 give totalFinalDmg 30, and a zero sum later
        // replaces that kind's impact with a delay.
        int totalShieldDmg = 0;
        int totalShipDmg = 0;
        int totalFinalDmg = 0;
        int deviceFinalDmg = 0;
        int totalOverloadDmg = 0;
        string popupTxt = string.Empty;
        // Despite their names, both color pairs are used for every weapon. The first pair is set
        // from damage-type effectiveness against the target, and the second from the hit result.
        Color32 laserTopPopupTextColor = PopupTextColorRedTop;
        Color32 laserBottomPopupTextColor = PopupTextColorRedBottom;
        Color32 deviceTopPopupTextColor = PopupTextColorOrangeTop;
        Color32 deviceBottomPopupTextColor = PopupTextColorOrangeBottom;

        // weapon fires
        for (int i = 0; i < combatSingle.weapList.Count; i++) {
            CombatResultWeapon cWeap = combatSingle.weapList[i];
            if (cWeap == null) continue;

            Weapon w = cWeap.weap;
            if (w == null) continue;

            totalShieldDmg += cWeap.shieldDmg;
            // The bar total uses actualShipDmg, while the popup numbers and kind sums below use
            // shieldDmg + shipDmg. The bar can therefore move by a different amount than the
            // popups show.
            totalShipDmg += cWeap.actualShipDmg;

            // MISS is chosen before the glancing and critical checks. A critical hit with 0 shield
            // and 0 ship damage therefore still shows MISS in grey.
            if (cWeap.shieldDmg + cWeap.shipDmg == 0) { // shield + ship
                popupTxt = LocalizationPackage.Language.Get("MISS", "General");
                deviceTopPopupTextColor = PopupTextColorGreyTop;
                deviceBottomPopupTextColor = PopupTextColorGreyBottom;
            } else if (cWeap.isGlancingBlow) {
                popupTxt = LocalizationPackage.Language.Get("GLANCING", "General");
                deviceTopPopupTextColor = PopupTextColorGreyTop;
                deviceBottomPopupTextColor = PopupTextColorGreyBottom;
            } else if (cWeap.isCriticalHit) {
                popupTxt = LocalizationPackage.Language.Get("CRITICAL", "General");
                deviceTopPopupTextColor = PopupTextColorOrangeTop;
                deviceBottomPopupTextColor = PopupTextColorOrangeBottom;
            } else {
                popupTxt = LocalizationPackage.Language.Get("HIT", "General");
                deviceTopPopupTextColor = PopupTextColorWhite;
                deviceBottomPopupTextColor = PopupTextColorWhite;
            }

            // application of damage
            switch ((Weapon.DamageType)w.damageType) {
                // Physical & Energy
                case Weapon.DamageType.Physical:
                case Weapon.DamageType.Energy:
                    if (w.damageType == (int)Weapon.DamageType.Physical)
                        physicalWeaponObtainedFlg = true;
                    if (w.damageType == (int)Weapon.DamageType.Energy)
                        energyWeaponObtainedFlg = true;
                    // Only Hypervelocity and PressureContinuous densities are tracked for visuals.
                    // A Physical or Energy weapon of another density still sets the physical or
                    // energy weapon flag, and that flag drives the mecha branch below.
                    if (w.density == (int)Weapon.DensityType.Hypervelocity) {
                        // Only the first hypervelocity weapon is kept for the fire visual. Every
                        // hypervelocity weapon still adds to deviceFinalDmg.
                        if (kineticProjectileWeapon == null) {
                            kineticProjectileObtainedFlg = true;
                            kineticProjectileWeapon = w;
                            if (cWeap.shieldDmg > 0) {
                                physicalDmgObtainedFlg = true;
                            }
                        }
                        deviceFinalDmg += cWeap.shieldDmg + cWeap.shipDmg;
                    } else if (w.density == (int)Weapon.DensityType.PressureContinuous) {
                        if (laserBeamWeapon == null) {
                            laserBeamObtainedFlg = true;
                            laserBeamWeapon = w;
                            if (cWeap.shieldDmg > 0) {
                                energyDmgObtainedFlg = true;
                            }
                        }
                        totalFinalDmg += cWeap.shieldDmg + cWeap.shipDmg;
                    }
                    break;

                // Explosive
                case Weapon.DamageType.Explosive:
                    if (ballisticProjectileWeapon == null) {
                        ballisticProjectileWeapon = w;
                        if (cWeap.shieldDmg > 0) {
                            overloadDmgObtainedFlg = true;
                        }
                    }
                    totalOverloadDmg += cWeap.shieldDmg + cWeap.shipDmg;
                    break;

                default:
                    break;
            }

            // weapon name display
            weaponTravel.Add(DisplayDamageInfoCoroutine(w.translatedName(), w.iconName, Utils.TextureType.Equipment, 0.5f));

            // add popup to the individual weapon display
            int damageEffectiveness = CombatUtil.CalculateDamageTypeEffectiveness(w.damageType, target);
            switch ((CombatUtil.DamageEffectiveness)damageEffectiveness) {
                case CombatUtil.DamageEffectiveness.Ineffective:
                    laserTopPopupTextColor = PopupTextColorGreyTop;
                    laserBottomPopupTextColor = PopupTextColorGreyTop;
                    break;
                case CombatUtil.DamageEffectiveness.Effective:
                    laserTopPopupTextColor = PopupTextColorRedTop;
                    laserBottomPopupTextColor = PopupTextColorRedTop;
                    break;
                default:    // case CombatUtil.DamageEffectiveness.Normal:
                    laserTopPopupTextColor = PopupTextColorWhite;
                    laserBottomPopupTextColor = PopupTextColorWhite;
                    break;
            }

            // This is a direct call, not a queued task, so each per-weapon display updates while
            // the chain is built, not while it plays.
            UpdateDisplayDamage(cWeap.infoIndex, cWeap.shieldDmg + cWeap.shipDmg, popupTxt, laserTopPopupTextColor, laserBottomPopupTextColor, deviceTopPopupTextColor, deviceBottomPopupTextColor);
        }

        // weaponTravel is empty when every entry was null or had no weapon. In that case no
        // name-display task is added.
        if (weaponTravel.registeredTasks > 0) {
            attackP.Add(weaponTravel);
        }

        // Without a ShipPrefabScript on the attacker, no camera, turret or fire tasks are built
        // and attackP is never queued.
        ShipPrefabScript aShipPrefabScript = attacker.go.GetComponentInChildren<ShipPrefabScript>();
        if (aShipPrefabScript != null) {
            // turretDir stays zero for mechas, fighters and ships that take the front-camera path.
            // It is still passed to the fire tasks in those cases.
            Vector3 turretDir = Vector3.zero;
            // serial holds the turret animation and, when one is present, the weapon fire added
            // later, so firing waits until the turret animation ends.
            SerialTaskCollection serial = new SerialTaskCollection();

            // Camera
            if (attacker.shipclass.id == (int)Data.ShipClass.Mecha || attacker.shipclass.id == (int)Data.ShipClass.Fighter) {
                if (aShipPrefabScript.isMecha) {
                    attackP.Add(CameraOnMecha(attacker, isPlayerTeamFlg));

                    // This fixed camera move runs in parallel with CameraOnMecha inside attackP.
                    CameraSequence mechaSeq = new CameraSequence();
                    mechaSeq.cameraStartPosition = new Vector3(2.5f, 0f, 0.8f);
                    mechaSeq.cameraLookAtPosition = new Vector3(-2f, 0f, -2.5f);
                    mechaSeq.alwaysLookAt = true;
                    mechaSeq.isUsingPath = false;
                    mechaSeq.cameraEndPosition = new Vector3(0.2f, 0.1f, 0.7f);
                    mechaSeq.duration = 1.3f;
                    mechaSeq.minDuration = 1.3f;
                    attackP.Add(PlayCameraSequence(attacker, mechaSeq));

                    // At completion the prefab is looked up again and shipGo is rotated by the
                    // negative of CutsceneRotationOffset.x around X. Nothing happens when no
                    // MechaPrefabScript is found.
                    seqData.GetSeqAction().onComplete += () => {
                    	MechaPrefabScript mechaPrefab = attacker.go.GetComponentInChildren<MechaPrefabScript>();
	                    if (mechaPrefab != null) {
	                        attacker.shipGo.transform.Rotate(-mechaPrefab.CutsceneRotationOffset.x, 0, 0);
	                    }
                    };
                } else {
                    attackP.Add(CameraOnFighter(attacker, isPlayerTeamFlg));
                }
            } else if (laserBeamObtainedFlg || kineticProjectileObtainedFlg) {
                // The turret animation and turret camera are used only when these flag and turret
                // pairings match. Otherwise the ship gets the front camera and no turret
                // animation.
                if ((laserBeamObtainedFlg && aShipPrefabScript.HasPhysicalTurrets) || (kineticProjectileObtainedFlg && aShipPrefabScript.HasEnergyTurrets)) {
                    if (isPlayerTeamFlg) {
                        turretDir = aShipPrefabScript.TurretDirectionDiagonalRight;
                    } else {
                        turretDir = aShipPrefabScript.TurretDirectionDiagonalLeft;
                    }

                    // If Corvette, focus on entire Ship rather then just the turret, places camer a little higher
                    if (attacker.shipclass.id == (int)Data.ShipClass.Corvette) {
                        attackP.Add(CameraOnShipFront(attacker, isPlayerTeamFlg));
                    } else {
                        attackP.Add(CameraOnShipTurrets(attacker, isPlayerTeamFlg));
                    }

                    // The turret task is the first task in serial, and serial joins attackP now;
                    // weapon fire may be appended to serial later.
                    serial.Add(AnimateShipTurrets(attacker, turretDir, laserBeamObtainedFlg, kineticProjectileObtainedFlg));
                    attackP.Add(serial);
                } else {
                    attackP.Add(CameraOnShipFront(attacker, isPlayerTeamFlg));
                }
            } else {
                attackP.Add(CameraOnShipFront(attacker, isPlayerTeamFlg));
            }

            // weapon fire for visuals
            if (laserBeamWeapon != null || kineticProjectileWeapon != null || ballisticProjectileWeapon != null) {
                if (aShipPrefabScript.isMecha) {
                    // Only at max 1 Energy and 1 Physical weapon per Mecha currently
                    if (physicalWeaponObtainedFlg) {
                        // Mechas use the shared MechaPhysicalWeapon or MechaEnergyWeapon fields
                        // instead of the actual weapon, and physical wins when both flags are set.
                        // The last argument is true only when neither the first beam nor the first
                        // hypervelocity weapon did shield damage.
                        weaponFireP.Add(GenerateWeaponFire(attacker, MechaPhysicalWeapon, turretDir, 0.3f));
                        receiveDmgP.Add(GenerateWeaponFireDef(attacker, target, MechaPhysicalWeapon, turretDir, isPlayerTeamFlg, (!energyDmgObtainedFlg && !physicalDmgObtainedFlg)));
                    } else if (energyWeaponObtainedFlg) {
                        weaponFireP.Add(GenerateWeaponFire(attacker, MechaEnergyWeapon, turretDir, 0.4f));
                        receiveDmgP.Add(GenerateWeaponFireDef(attacker, target, MechaEnergyWeapon, turretDir, isPlayerTeamFlg, (!energyDmgObtainedFlg && !physicalDmgObtainedFlg)));
                    }
                } else {
                    // Multiple weapons of a class may be fired, but only 1 VFX of a weapon class is fired

                    if (laserBeamWeapon != null) {
                        // When beams did zero total damage, the impact task is replaced with
                        // DelayCoroutine(1f). Otherwise the impact receives true as its last
                        // argument when the first beam did no shield damage.
                        weaponFireP.Add(GenerateWeaponFire(attacker, laserBeamWeapon, turretDir, 0.4f));
                        if (totalFinalDmg == 0) {
                            receiveDmgP.Add(DelayCoroutine(1f));
                        } else {
                            receiveDmgP.Add(GenerateWeaponFireDef(attacker, target, laserBeamWeapon, turretDir, isPlayerTeamFlg, !energyDmgObtainedFlg));
                        }
                    }

                    if (kineticProjectileWeapon != null) {
                        weaponFireP.Add(GenerateWeaponFire(attacker, kineticProjectileWeapon, turretDir, 0.4f));
                        // The same rule applies to hypervelocity weapons, keyed on deviceFinalDmg
                        // and physicalDmgObtainedFlg.
                        if (deviceFinalDmg == 0) {
                            receiveDmgP.Add(DelayCoroutine(1f));
                        } else {
                            receiveDmgP.Add(GenerateWeaponFireDef(attacker, target, kineticProjectileWeapon, turretDir, isPlayerTeamFlg, !physicalDmgObtainedFlg));
                        }
                    }
                }

                // overload
                if (ballisticProjectileWeapon != null) {
                    // Explosive weapons get their fire and impact for mechas and non-mechas alike,
                    // after the branch above.
                    weaponFireP.Add(GenerateWeaponFire(attacker, ballisticProjectileWeapon, turretDir, 0.4f));
                    if (totalOverloadDmg == 0) {
                        receiveDmgP.Add(DelayCoroutine(1f));
                    } else {
                        receiveDmgP.Add(GenerateWeaponFireDef(attacker, target, ballisticProjectileWeapon, turretDir, isPlayerTeamFlg, !overloadDmgObtainedFlg));
                    }
                }

                // If a turret animation was queued, the fire joins serial so it plays after the
                // turrets move. Otherwise the fire runs in parallel with the camera in attackP.
                if (weaponFireP.registeredTasks > 0) {
                    if (serial.registeredTasks > 0) {
                        serial.Add(weaponFireP);
                    } else {
                        attackP.Add(weaponFireP);
                    }
                }

                // Impacts go into receiveDmg first, so the bars and explosion added below start
                // only after every impact task ends.
                if (receiveDmgP.registeredTasks > 0) {
                    receiveDmg.Add(receiveDmgP);
                }
            }

            // lastly push ATK + CAMERA action
            seqData.GetSeqAction().Add(attackP);
        }

        // When no VFX were queued (no prefab, or no recognised weapon), the target camera, bars
        // and explosion are skipped; ships, camera and the awaiting flag are still reset.
        if (receiveDmg.registeredTasks > 0) {
            // The target camera is chosen by the target's class. Mecha and Fighter targets share
            // the corvette sequence, and every class other than Battleship, Mecha or Fighter uses
            // the general one.
            if (target.shipclass.id == (int)Data.ShipClass.Battleship) {
                weaponTravelP.Add(PlayCameraSequence(target, receiveDmgCamSeqBattleship));
            } else if (target.shipclass.id == (int)Data.ShipClass.Mecha || target.shipclass.id == (int)Data.ShipClass.Fighter) {
                weaponTravelP.Add(PlayCameraSequence(target, receiveDmgCamSeqCorvette));
            } else {
                weaponTravelP.Add(PlayCameraSequence(target, receiveDmgCamSeqGeneral));
            }
            receiveDmg.Add(UpdateShieldBar(target, totalShieldDmg, string.Empty));
            receiveDmg.Add(UpdateHPBar(target, totalShipDmg));
            // target.hp is read while the chain is built, so this relies on hp already holding
            // this round's result. IsScheduledToExplode is set at once, before the explosion
            // plays.
            if (target.hp <= 0) {
                target.IsScheduledToExplode = true;
                receiveDmg.Add(ExplodeShip(target));
            }
			weaponTravelP.Add(receiveDmg);
            // Next comes a 0.5-second delay, and the popups go into the post-action collection.
            // The hull figure is totalDmg minus totalShieldDmg, so totalDmg 120 with 45 shield
            // damage shows 45 and 75.
            seqData.GetSeqAction().Add(weaponTravelP);

            // return camera to default position
            seqData.GetSeqAction().Add(DelayCoroutine(0.5f));
			
			// add shield damage numbers on the Ship
            CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, totalShieldDmg, combatSingle.totalDmg - totalShieldDmg, 0.4f);
        }
        // These handlers are added even when no visuals were queued, so ship positions and the
        // camera reset after any call that passed validation.
        seqData.GetSeqAction().onComplete += ResetAllShipPositions;
        seqData.GetSeqAction().onComplete += ResetCameraPosition; // tells the camera to return to normal
        // The awaiting flag clears only when the post-action collection completes, which is after
        // the popups, not when the action collection ends.
        seqData.GetSeqPostAction().onComplete += () => {
                    isAwaitingBasicAtkCutscene = false;
                };
    }


    // PlayCutscene postprocessing (faster without visualFX)
    private void playCombatSingleRoundQuick(CombatSingleRound combatSingle, ActionSeqData seqData) {
        // validate data exist
        if (combatSingle == null) return;
        // An empty weapon list is accepted here, and then only the explosion check at the end can
        // queue anything.
        if (combatSingle.weapList == null) return;
        if (seqData == null) return;

        ShipCombat attacker = combatSingle.c;
        ShipCombat target = combatSingle.t;

        // There is no positioning, camera or bar task. Each kept weapon's GenerateWeaponFireQuick
        // receives its kind's shield and ship sums and the popup chain for that kind.
        ParallelTaskCollection attackP = new ParallelTaskCollection();
        ParallelTaskCollection weaponFireP = new ParallelTaskCollection();
        CombatResultWeapon cWeap = null;
        Weapon w = null;
        // As in the full version, each flag is set only from the first weapon of its kind having
        // shield damage. energyDmgObtainedFlg here belongs to the explosive kind.
        bool laserBeamObtainedFlg = false;
        bool plasmaProjectileObtainedFlg = false;
        bool energyDmgObtainedFlg = false;
        int laserBeamShieldDmg = 0;
        int energyDevShieldDmg = 0;
        int ballisticShieldDmg = 0;
        int laserBeamShipDmg = 0;
        int energyDevShipDmg = 0;
        int ballisticShipDmg = 0;
        Weapon laserBeamWeapon = null;
        Weapon plasmaProjectileWeapon = null;
        Weapon ballisticProjectileWeapon = null;
        string popupTxt = string.Empty;
        Color32 topPopupTextColor = PopupTextColorWhite;
        Color32 bottomPopupTextColor = PopupTextColorWhite;
        // There is one serial popup chain per kind, so popups of the same kind play in list order
        // inside the matching GenerateWeaponFireQuick call.
        SerialTaskCollection laserBeamWeaponTravel = new SerialTaskCollection();
        SerialTaskCollection projectileWeaponTravel = new SerialTaskCollection();
        SerialTaskCollection ballisticProjectileWeaponTravel = new SerialTaskCollection();
        // popupChain points at the popup chain for the current weapon's kind. It is not reset per
        // weapon, so a weapon of an unhandled type or density adds its popup to the previous
        // weapon's chain, or to none if it comes first.
        SerialTaskCollection popupChain = null;

        // weapon fires
        for (int i = 0; i < combatSingle.weapList.Count; i++) {
            cWeap = combatSingle.weapList[i];
            if (cWeap == null) continue;

            w = cWeap.weap;
            if (w == null) continue;

            // The colors are reset for every weapon, because a plain HIT below leaves them
            // unchanged and would otherwise carry over the previous weapon's colors.
            topPopupTextColor = PopupTextColorWhite;
            bottomPopupTextColor = PopupTextColorWhite;
            switch ((Weapon.DamageType)w.damageType) {
                // Physical & Energy
                case Weapon.DamageType.Physical:
                case Weapon.DamageType.Energy:
                    if (w.density == (int)Weapon.DensityType.Hypervelocity) {
                        if (plasmaProjectileWeapon == null) {
                            plasmaProjectileWeapon = w;
                            if (cWeap.shieldDmg > 0) {
                                plasmaProjectileObtainedFlg = true;
                            }
                        }
                        // These sums use actualShipDmg for hull damage, while the popup text uses
                        // shieldDmg + shipDmg.
                        energyDevShieldDmg += cWeap.shieldDmg;
                        energyDevShipDmg += cWeap.actualShipDmg;
                        popupChain = projectileWeaponTravel;
                    } else if (w.density == (int)Weapon.DensityType.PressureContinuous) {
                        if (laserBeamWeapon == null) {
                            laserBeamWeapon = w;
                            if (cWeap.shieldDmg > 0) {
                                laserBeamObtainedFlg = true;
                            }
                        }
                        laserBeamShieldDmg += cWeap.shieldDmg;
                        laserBeamShipDmg += cWeap.actualShipDmg;
                        popupChain = laserBeamWeaponTravel;
                    }
                    break;

                // Explosive
                case Weapon.DamageType.Explosive:
                    if (ballisticProjectileWeapon == null) {
                        ballisticProjectileWeapon = w;
                        if (cWeap.shieldDmg > 0) {
                            energyDmgObtainedFlg = true;
                        }
                    }
                    ballisticShieldDmg += cWeap.shieldDmg;
                    ballisticShipDmg += cWeap.actualShipDmg;
                    popupChain = ballisticProjectileWeaponTravel;
                    break;
            }

            // final display
            if ((cWeap.shieldDmg + cWeap.shipDmg) > 0) {
                if (cWeap.isGlancingBlow) {
                    popupTxt = LocalizationPackage.Language.Get("GLANCING", "General");
                    topPopupTextColor = PopupTextColorGreyTop;
                    bottomPopupTextColor = PopupTextColorGreyBottom;
                } else if (cWeap.isCriticalHit) {
                    popupTxt = LocalizationPackage.Language.Get("CRITICAL", "General");
                    topPopupTextColor = PopupTextColorOrangeTop;
                    bottomPopupTextColor = PopupTextColorOrangeBottom;
                } else {
                    popupTxt = LocalizationPackage.Language.Get("HIT", "General");
                }
            } else {
                popupTxt = LocalizationPackage.Language.Get("MISS", "General");
                topPopupTextColor = PopupTextColorGreyTop;
                bottomPopupTextColor = PopupTextColorGreyBottom;
            }
			
            // damage text
            if (popupChain != null) {
                // "N0" groups thousands by the current culture, so 1234 prints as "1,234" under
                // en-US.
                popupChain.Add(CreatePopupTextCouroutine(target, (cWeap.shieldDmg + cWeap.shipDmg).ToString("N0"), 0.4f, topPopupTextColor, bottomPopupTextColor, popupTxt));
            }
        }

        // Without a ShipPrefabScript no fire task is queued, and the popup chains built above are
        // never handed to anything.
        ShipPrefabScript aShipPrefabScript = attacker.go.GetComponentInChildren<ShipPrefabScript>();
        if (aShipPrefabScript != null) {
            if (laserBeamWeapon != null || plasmaProjectileWeapon != null || ballisticProjectileWeapon != null) {
                // weapons
                if (laserBeamWeapon != null) {
                    weaponFireP.Add(GenerateWeaponFireQuick(attacker, target, laserBeamWeapon, !laserBeamObtainedFlg, laserBeamShieldDmg, laserBeamShipDmg, laserBeamWeaponTravel));
                }
                if (plasmaProjectileWeapon != null) {
                    weaponFireP.Add(GenerateWeaponFireQuick(attacker, target, plasmaProjectileWeapon, !plasmaProjectileObtainedFlg, energyDevShieldDmg, energyDevShipDmg, projectileWeaponTravel));
                }
                if (ballisticProjectileWeapon != null) {
                    weaponFireP.Add(GenerateWeaponFireQuick(attacker, target, ballisticProjectileWeapon, !energyDmgObtainedFlg, ballisticShieldDmg, ballisticShipDmg, ballisticProjectileWeaponTravel));
                }

                if (weaponFireP.registeredTasks > 0) {
                    attackP.Add(weaponFireP);
                }

                // attackP is non-empty whenever weaponFireP was added, because at least one kept
                // weapon queued a task.
                if (attackP.registeredTasks > 0) {
                    seqData.GetSeqAction().Add(attackP);
                }
            }
        }

        // final display - explosion
        if (target.hp <= 0) {
            target.IsScheduledToExplode = true;
            seqData.GetSeqAction().Add(ExplodeShip(target));
        }
    }

    private void removeAtkSeq(ActionSeqData seqData) {
        // Nothing happens when the list or seqData is null or seqData is not listed.
        if (queuedAutoAtkList == null || seqData == null) {
            return;
        }
        if (queuedAutoAtkList.Contains(seqData)) {
            queuedAutoAtkList.Remove(seqData);
        }
    }

    private void removeSpecialAtkSeq(ActionSeqData seqData) {
        // The special-attack awaiting flag is cleared first, even when the list or seqData is
        // null.
        isAwaitingSpecialAtkCutscene = false;
        if (queuedSpecialAtkList == null || seqData == null) {
            return;
        }
        if (queuedSpecialAtkList.Contains(seqData)) {
            queuedSpecialAtkList.Remove(seqData);
        }
    }

    
    /// <summary>
    /// Polls once per frame until queuedAutoAtkList is empty. It gives up once the summed
    /// Time.deltaTime exceeds WEAPON_TRAVEL_DISTANCE.
    /// </summary>
    private IEnumerator WaitForAtkSeqToEndCoroutine() {
        float elapsedTime = 0f;
        while (queuedAutoAtkList.Count != 0) {
            elapsedTime += Time.deltaTime;
            if (elapsedTime > WEAPON_TRAVEL_DISTANCE) {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Scans the first totalCount entries of chars and skips null, dead and deactivated ships. The
    /// strict comparison keeps the earliest ship on ties and never picks a ship at 0, so 0.4, 0.7,
    /// 0.7 picks index 1 and all zeros return null.
    /// </summary>
    private ShipCombat GetHighestActionShip() {
        ShipCombat c = null;
        ShipCombat highestShipActionInCombat = null;
        float c_pct = 0f;
        float highest_pct = 0f;
        for (int i = 0; i < totalCount; i++) {
            c = chars[i];
            if (c == null || c.hp <= 0 || c.deactivated) continue;

            c_pct = c.GetShipActionPercent();
            if (highest_pct < c_pct) {
                highest_pct = c_pct;
                highestShipActionInCombat = c;
            }
        }
        return highestShipActionInCombat;
    }

    private void QueueNextShipAction(ShipCombat c = null) {
        if (c == null) {
            return;
        }

        // Each queued type sets the action bar's new maximum and the status icon. BasicAtk and
        // Defend use fixed maxima, and a special's maximum comes from its cast time.
        switch ((CombatUtil.QueuedActionType)c.currentQueuedActionType) {
            case CombatUtil.QueuedActionType.BasicAtk:
                // Reset Action Bar Max
                c.SetCurrentMaxAction(CombatUtil.BASIC_ATK_MAX_ACTION, ActionBarOrange);
                c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.BasicAtk);
                break;
            case CombatUtil.QueuedActionType.ShipSpecial:
                // only hardcoded Ship Specials are valid
                if (c.ship.special == null || !HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id)) {
                    return;
                }

                // Reset Action Bar Max
                c.SetCurrentMaxAction(c.ulti1.baseCastTime * c.multiplierUltiDelay * CombatUtil.SECOND_TO_ACTION, ActionBarOrange);
                if (c.shipStatusScript != null) {
                    c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.ShipSpecial);
                    // The icon type is set first, and its texture then loads by coroutine into
                    // ActionIcon.
                    StartCoroutine(Utils.SetTextureAssetBundle(c.ShipSpecialIconName, c.shipStatusScript.ActionIcon, Utils.TextureType.Skill, true));
                }

                // Show ready effects
                c.ShowChargingEffect(true);
                c.ShowCrewDialogue(true);
                // The crew dialogue shown just above is hidden by this coroutine after its default
                // 2-second wait.
                StartCoroutine(HideCrewDialogue(c));
                break;
            case CombatUtil.QueuedActionType.Defend:
                c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.Defend;

                // Reset Action Bar Max
                c.SetCurrentMaxAction(CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
                // Next the shield value is read before PerformDefendAction, and old minus new is
                // passed to UpdateShieldBar. A defend taking the shield from 50 to 80 therefore
                // passes -30.
                c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.Defend);

                // Get DIsplayed Shield Value
                float shieldHp = c.shieldHp;

                // Do Defend Action
                c.PerformDefendAction();

                // display changes
                StartCoroutine(UpdateShieldBar(c, shieldHp - c.shieldHp, string.Empty));
                break;
            default: // None
                c.shipStatusScript.DisplayActionIcon(CombatUtil.QueuedActionType.None);
                break;
        }
    }

    private void ShowActionInfo(ShipCombat c = null, int actionType = (int)CombatUtil.QueuedActionType.None) {
        // The panel is hidden first, so every early return and every unhandled type leaves it
        // hidden.
        Utils.HideCanvasGroup(actionInfoPanel);

        if (c == null) {
            return;
        }

		if (actionType == (int)CombatUtil.QueuedActionType.None) {
			return;
		}

        switch ((CombatUtil.QueuedActionType)actionType) {
            case CombatUtil.QueuedActionType.BasicAtk:
                UpdateBasicAttackInfo(c);
                Utils.ShowCanvasGroup(actionInfoPanel);
                break;
            case CombatUtil.QueuedActionType.ShipSpecial:
                // A ship without a special keeps the panel hidden.
                if (c.ship.special == null) {
                    return;
                }

                // Delay and cooldown both pass action units and the ship's speed through
                // CalculateActionDelay. "F2" shows two decimals, so 1.5 displays as "1.50s".
                float specialDelay = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCastTime * c.multiplierUltiDelay * CombatUtil.SECOND_TO_ACTION);
                actionNameLabel.text = c.ship.special.translatedName();
                float specialVal = ShipSpecialUtil.CalculateSpecialValueForCombat(c.ship.special.id, c);
                // The special's translated description is a format string whose {0} receives the
                // computed special value, grouped with "N0".
                actionDescriptionLabel.text = string.Format(c.ship.special.translatedDescription(), specialVal.ToString("N0"));
                actionDelayText.text = specialDelay.ToString("F2") + "s";
                float specialCooldown = CombatUtil.CalculateActionDelay(c.speed, c.ulti1.baseCooldownTime * c.multiplierUltiCooldown * CombatUtil.SECOND_TO_ACTION);
                actionCooldownText.text = specialCooldown.ToString("F2") + "s";
                Utils.ShowCanvasGroup(actionInfoPanel);
                break;
            case CombatUtil.QueuedActionType.Defend:
                // Defend has no delay. Its cooldown uses ACTION_COOLDOWN_MAX_ACTION, the same
                // value QueueNextShipAction sets as the bar maximum for Defend.
                float defendCooldown = CombatUtil.CalculateActionDelay(c.speed, CombatUtil.ACTION_COOLDOWN_MAX_ACTION);
                actionNameLabel.text = LocalizationPackage.Language.Get("COMBAT_DEFEND", "General", "Defend");
                actionDescriptionLabel.text = LocalizationPackage.Language.Get("COMBAT_DEFEND_DESCRIPTION", "General", "Regens shield and raise evasion by 20% for 1 turn.");
                actionDelayText.text = "0.00s";
                actionCooldownText.text = defendCooldown.ToString("F2") + "s";
                Utils.ShowCanvasGroup(actionInfoPanel);
                break;
            default:
                break;
        }
    }

    private void UpdateBasicAttackInfo(ShipCombat c = null) {
        if (c == null) {
            return;
        }

        // The basic attack cooldown depends on how many weapons this ship fires, and is then
        // converted to seconds by speed. The damage shown is CalculateSelectedWeaponDamage's
        // result, not a value computed here.
        float basicAtkDelay = CombatUtil.CalculateActionDelay(c.speed, CombatUtil.CalculateBasicAtkCooldown(NumOfWeaponsFired(c)));
        int basicAtkAvgDmg = CombatUtil.CalculateSelectedWeaponDamage(c);

        actionNameLabel.text = LocalizationPackage.Language.Get("COMBAT_ATTACK", "General", "Attack");
        string COMBAT_ATTACK_DESCRIPTION = LocalizationPackage.Language.Get("COMBAT_ATTACK_DESCRIPTION", "General", "Fire weapons dealing ~{0} damage");
        actionDescriptionLabel.text = string.Format(COMBAT_ATTACK_DESCRIPTION, basicAtkAvgDmg.ToString("N0"));
        actionDelayText.text = "0.00s";
        actionCooldownText.text = basicAtkDelay.ToString("F2") + "s";

        // if BASIC Attack Preview is already showing, preselect
        ShowEnemyShipArrows(CombatUtil.CalculateDominantWeaponDamage(c));
    }

    /// <summary>
    /// Clears the target and picks an action. An implemented special that is off cooldown is cast,
    /// except that a healing special falls back to a basic attack when the ship's own side is at
    /// full HP.
    /// </summary>
    private void ComputeAIAction(ShipCombat c) {
        if (c == null) {
            return;
        }

        // reset ship's target
        c.target = null;

        // if off cooldown, cast
        // if hardcoded special name does not exist, just do basic attack
        if (HARDCODED_SHIP_SPECIAL_IMPLEMENTED != null && c.ship.special != null && HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Contains(c.ship.special.id)
            && c.ulti1.currentCooldownTime <= 0) {
            // if basic heal and everyone in own team is at full hp, just do attack instead
            if (HARDCODED_SHIP_SPECIAL_IS_HEALING != null && HARDCODED_SHIP_SPECIAL_IS_HEALING.Contains(c.ship.special.id)) {
                // isTeam() selects leftChars, so the full-HP check looks at the caster's own side.
                ShipCombat[] targetSide = c.isTeam() ? leftChars : rightChars;
                if (IsTeamFullHp(targetSide)) { // if full hp, basic
                    c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.BasicAtk;
                } else {
                    c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ShipSpecial;
                }
            } else { // else, always cast special
                c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ShipSpecial;
            }
        } else { // else, always do basic attack
            c.currentQueuedActionType = (int)CombatUtil.QueuedActionType.BasicAtk;
        }

        // A special is chosen only when it is implemented, so QueueNextShipAction's early return
        // for unimplemented specials is not reached from here.
        QueueNextShipAction(c);

        // hide ship actions UI
        if (isAwaitingPlayerCommand) {
            isAwaitingPlayerCommand = false;
            ShowActionUI(false);
            targetIndicator.SetActive(false);
            ShowAttackIndicator(false, true);
            ResetShipBeingTargeted();
        }
    }

    private void ResetShipBeingTargeted() {
        for (int i = 0; i < chars.Length; i++) {
            ShipCombat c = chars[i];
            // Only ships that pass IsValidTarget have their targeted marker turned off.
            if (!IsValidTarget(c)) continue;
            c.ShowBeingTargetedUI(false);
        }
    }

    private bool IsTeamFullHp(ShipCombat[] targetSide) {
        // A null side counts as not full, while an empty side, or one with only invalid ships,
        // counts as full.
        if (targetSide == null) {
            return false;
        }

        bool isTeamFullHp = true;
        for (int i = 0; i < targetSide.Length; i++) {
            ShipCombat c = targetSide[i];
            if (!IsValidTarget(c)) continue;
            // One damaged valid ship is enough: 100/100 and 80/100 gives false, and the loop stops
            // at the first such ship.
            if (c.hp < c.hpMax) {
                isTeamFullHp = false;
                break;
            }
        }

        return isTeamFullHp;
    }

    // TESTING Skill Effects
	
	private void testListAllSkillEffects() {
		// Each call below resets SkillEffectText, so after the loop the text reflects only the
		// last entry in chars, which is empty when that ship is invalid.
		Utils.DebugLog("testListAllSkillEffects");
		for (int i = 0; i < chars.Length; i++) {
			ListSkillEffectsAffectingShip(chars[i]);
		}
	}
	
	private void ListSkillEffectsAffectingShip(ShipCombat c) {
		if (SkillEffectText == null) {
			return;
		}
		
		// The text is cleared before the validity check, so an invalid ship leaves the text empty
		// and the panel unchanged.
		SkillEffectText.text = string.Empty;
		
		if (!IsValidTarget(c)) { // only display valid targets
			return;
		}
		
		SkillEffectShipLabel.text = LocalizationPackage.Language.Get("Ship", "Game Terms", "Ship") + ": " + c.TranslatedName;
		
		// skillList removes duplicate skills across every list below, and the descriptions appear
		// in the order the lists are walked, with equip effects between on-attack-hit and
		// on-defend-hit.
		List < Skill > skillList = new List < Skill > ();
		ListSkillEffects(c.effectStats, skillList);
		ListSkillEffects(c.effectStartTurn, skillList);
		ListSkillEffects(c.effectStartAttack, skillList);
		ListSkillEffects(c.effectStartDefend, skillList);
		ListSkillEffects(c.effectOnAttackHit, skillList);
		
		// Equip Effects
        if (c.shipEquips != null) {
            for (int i = 0; i < c.shipEquips.Count; i++) {
                if (c.shipEquips[i] != null && c.shipEquips[i].effects != null) {
                    ListSkillEffects(c.shipEquips[i].effects, skillList);
                }
            }
        }
		
		
		ListSkillEffects(c.effectOnDefendHit, skillList);
		ListSkillEffects(c.effectEndAttack, skillList);
		ListSkillEffects(c.effectEndDefend, skillList);
		
		// The placeholder is used only when no list added a description.
		if (SkillEffectText.text == string.Empty) {
			SkillEffectText.text = LocalizationPackage.Language.Get("NO_SKILL_EFFECTS", "Game Terms", "No Skill Effects.");
		}
		
		if (SkillEffectPanel != null) {
			SkillEffectPanel.SetActive(true);
		}

		skillList.Clear();
	}
	
	/// <summary>
	/// Appends the description of each skill not yet in skillList, with a blank line between
	/// entries. Two effects from the same skill therefore show one description.
	/// </summary>
	private void ListSkillEffects(List < CombatEffect > list, List < Skill > skillList) {
		if (SkillEffectText == null || list == null || list.Count == 0 || skillList == null) {
			return;
		}

		for (int i = 0; i < list.Count; i++) {
			CombatEffect e = list[i];
			if (e == null || e.skill == null) {
				continue;
			}
			
			// Contains uses the Skill type's equality, which means reference equality unless Skill
			// overrides Equals.
			if (skillList.Contains(e.skill)) {
				continue;
			} else {
				skillList.Add(e.skill);
				if (SkillEffectText.text != string.Empty) {
					SkillEffectText.text += "\n" + "\n";
				}
				SkillEffectText.text += e.skill.translatedDescription();
			}
		}
	}

	public void CloseSkillEffectUI() {
		if (SkillEffectPanel != null) {
			SkillEffectPanel.SetActive(false);
		}
	}
	
	// END: TESTING Skill Effects

    private IEnumerator HideCrewDialogue(ShipCombat c, float delay = 2f) {
        // Waits the given number of seconds frame by frame. The dialogue is hidden only if the
        // ship still passes IsValidTarget at that point.
        float elapsedTime = 0f;
        while (elapsedTime < delay) {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (!IsValidTarget(c)) {
            yield break;
        }

        if (c.shipStatusScript != null && c.shipStatusScript.CrewDialogue != null) {
            c.shipStatusScript.CrewDialogue.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps damage-type effectiveness against the target to one color, with the same mapping as the
    /// effectiveness switch in playCombatSingleRound.
    /// </summary>
    private Color32 GetDamageEffectivenessColor(int dmgType, ShipCombat t) {
        Color32 color = PopupTextColorWhite;
        int effectiveness = CombatUtil.CalculateDamageTypeEffectiveness(dmgType, t);
        switch ((CombatUtil.DamageEffectiveness)effectiveness) {
            case CombatUtil.DamageEffectiveness.Ineffective:
                color = PopupTextColorGreyTop;
                break;
            case CombatUtil.DamageEffectiveness.Effective:
                color = PopupTextColorRedTop;
                break;
            default: // case CombatUtil.DamageEffectiveness.Normal:
                color = PopupTextColorWhite;
                break;
        }
        return color;
    }

    private void ShowLoadingAnimation(bool flg = true) {
        if (LoadingAnimationPanel != null) {
            LoadingAnimationPanel.SetActive(flg);
        }
    }

    private void initUITranslations () {
		// cutscene_settings defaults to 0, which means full cutscenes, and any non-zero value
		// enables the reduced mode. action_timer_settings defaults to 1, which shows the timer,
		// and any other value hides it.
		isSkipCutsceneFlg = (PlayerPrefs.GetInt("cutscene_settings", 0) == 0) ? false : true;
		toggleCutsceneBtnLabel.text = isSkipCutsceneFlg ? LocalizationPackage.Language.Get("OPTION_CUTSCENE_REDUCED", "General") : LocalizationPackage.Language.Get("OPTION_CUTSCENE_FULL", "General");
		isShowingActionTimer = (PlayerPrefs.GetInt("action_timer_settings", 1) == 1) ? true : false;
		toggleActionTimerDisplayBtnLabel.text = isShowingActionTimer ? LocalizationPackage.Language.Get("OPTION_ACTION_TIMER_SHOW", "General") : LocalizationPackage.Language.Get("OPTION_ACTION_TIMER_HIDE", "General");
		quitCombatBtnLabel.text = LocalizationPackage.Language.Get("OPTION_QUIT_BATTLE", "General");
		LoadingAnimationText.text = LocalizationPackage.Language.Get("LOADING", "General");

        // The third argument to Get is used here as the fallback text.
        actionDelayLabel.text = LocalizationPackage.Language.Get("DELAY", "Game Terms", "Delay");
        actionCooldownLabel.text = LocalizationPackage.Language.Get("COOLDOWN", "Game Terms", "Cooldown");

        SkillEffectLabel.text = LocalizationPackage.Language.Get("SKILL_EFFECTS", "Game Terms", "SKILL EFFECTS");
        cep.initUITranslations();
	}

	private void initCombatTutorial() {
		Utils.DebugLog("initCombatTutorial");
		// A new dictionary is made on each call, so the fixed keys below never collide on Add. A
		// panel without a Button component is simply left out.
		UIDictonary = new Dictionary<string, Button>();
		// UIDictonary
		Button uiBtn = basicAtkPanel.GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("basicAtkBtn", uiBtn);
		}
		
		uiBtn = ultiPanel.GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("ultiPanel", uiBtn);
		}
		
		uiBtn = defendPanel.GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("defendBtn", uiBtn);
		}
		
		// weaponPanels is indexed by the Data.CharStates weapon values, so the array must be large
		// enough for Weapon1 through Weapon3.
		uiBtn = weaponPanels[(int)Data.CharStates.Weapon1].GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("weapon1Btn", uiBtn);
		}
		
		uiBtn = weaponPanels[(int)Data.CharStates.Weapon2].GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("weapon2Btn", uiBtn);
		}
		
		uiBtn = weaponPanels[(int)Data.CharStates.Weapon3].GetComponent<Button>();
		if (uiBtn != null) {
			UIDictonary.Add("weapon3Btn", uiBtn);
		}
		
		// Each toggle runs only while its flag is set, so a setting that is already off is left
		// alone.
		if(isAutoPlayFlg) {
			ToggleAutoPlay();
		}
		
		if(isSkipCutsceneFlg) {
			ToggleCutsceneSettings();
		}
		
		isCombatTutorial = true;
		isCombatTutorialBtnMode = true;
		Utils.HideCanvasGroup(optionsPanel);
		
		// The first right-side ship's special gets cast 1, cooldown 2 and current cooldown 0.5.
		// ComputeAIAction picks the special only once the current cooldown reaches zero or below.
		if (rightChars[0] != null) {
			ShipCombat tempShip = rightChars[(int)Data.ShipIndex.ShipZero];
			tempShip.ulti1.baseCastTime = 1f;
			tempShip.ulti1.baseCooldownTime = 2f;
			tempShip.ulti1.currentCooldownTime = 0.5f;
		}

		Utils.DebugLog(" >> CurrentLanguage : " + LocalizationPackage.Language.CurrentLanguage().ToString());
		// The tutorial starts only after the buttons are registered and the settings and flags
		// above are in place.
		processTutorial();
	}

}
