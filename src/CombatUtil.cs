/*
 * Static combat formulas: shield absorption, damage multipliers, armor and resist reduction,
 * accuracy with a row-based range penalty, action timing, and classification of armor and weapon
 * damage types. Most damage and accuracy helpers read modifiers from CombatSkill.multiplier, and
 * the damage helpers add multiplierWeapon to it per key, so those tables must hold the keys used.
 * Only CalculateDmgAfterShield changes game state, by writing the target's shieldHp.
 */
using UnityEngine;

public class CombatUtil
{
    public enum CombatType {
        Explore = 1,        
        PVP = 2,
    }
    /// <summary>
    /// Full value of the action gauge; CalculateTimeForAction measures the time left until it is
    /// reached.
    /// </summary>
    public static float MAX_ACTION = 100f;
    public static float BASIC_ATK_MAX_ACTION = 0.01f;
    public static float ACTION_COOLDOWN_MAX_ACTION = 100f;
    public static float SECOND_TO_ACTION = 100f;
    public static float MIN_SHIP_SPEED = 10f;

    /// <summary>
    /// Returned as an int by CalculateDamageTypeEffectiveness.
    /// </summary>
    public enum DamageEffectiveness {
        Ineffective = 0, // Physical Weapon vs Physical Armor, Energy Weapon vs Energy Armor
        Neutral = 1, // Mixed armor or explosive weapon
        Effective = 2, // Physical Weapon vs Energy Armor, Energy Weapon vs Physical Armor
    }

    public enum QueuedActionType {
        None = 0,
        BasicAtk = 1,
        ShipSpecial = 2,
        ActionCooldown = 3,
        Defend = 4,
    }

    /// <summary>
    /// Example: shieldHp 100, rawDmg 200, bypass 0.1, shieldMult 1. Then 20 bypasses the shield,
    /// 180 exceeds 100, and 80 breaks through, so shieldHp is 0 and the result is 100. With
    /// Explosive damage the shield counts as 200, so 180 is absorbed, 20 remains and is halved to
    /// 10, and the result is 20.
    /// </summary>
    public static float CalculateDmgAfterShield(float rawDmg, int dmgType, ShipCombat t)
    {
        float shield = t.shieldHp;

        // Apply Vulnerable Shield if it was EMP
        if (dmgType == (int) Weapon.DamageType.Explosive)
        {
            shield *= 2f ;
        }

        float bypassPartial = CombatSkill.multiplier["DamageThroughShield"] + CombatSkill.multiplierWeapon["DamageThroughShield"];
        // The bypassed part is rounded, taken off before the shield applies and added back at the
        // return.
        float bypassPartialDmg = Mathf.Round(rawDmg * bypassPartial);
        rawDmg -= bypassPartialDmg;

        float shieldMult = CombatSkill.multiplier["DamageShield"] + CombatSkill.multiplierWeapon["DamageShield"];
        float dmgAfterShield = Mathf.Round(rawDmg * shieldMult);

        // Shield Reduce All Damage
        if ( shield >= dmgAfterShield )
        {
            t.shieldHp = shield - dmgAfterShield;
            // Halve shield after every blow
            if (dmgType == (int) Weapon.DamageType.Explosive)
            {
                t.shieldHp = Mathf.Round(t.shieldHp * 0.5f);
            }
            dmgAfterShield = 0;
        }
        // Damage break through
        else
        {
            // Get Real Damage
            dmgAfterShield -= shield;
            // Converts the overflow back to pre-multiplier units; it is skipped when the
            // multiplier is 1 or not positive. Example: mult 2, rawDmg 100, shield 50 gives
            // 200−50=150, and 150/2=75.
            if (shieldMult != 1 && shieldMult > 0)
            {
                dmgAfterShield /= shieldMult;
            }

            // Set shield to 0
            t.shieldHp = 0f;
        }



        return dmgAfterShield + bypassPartialDmg;
    }
    /// <summary>
    /// DamageAll applies to every type; a type outside the three known ones gets only DamageAll.
    /// </summary>
    public static float ApplyDmgMultiplier(float rawDmg, int type)
    {
        rawDmg *= CombatSkill.multiplier["DamageAll"] + CombatSkill.multiplierWeapon["DamageAll"] ;

        switch (type)
        {
            case ((int) Weapon.DamageType.Physical): rawDmg *= CombatSkill.multiplier["DamagePhysical"] + CombatSkill.multiplierWeapon["DamagePhysical"]; break;
            case ((int) Weapon.DamageType.Energy):rawDmg *= CombatSkill.multiplier["DamageEnergy"] + CombatSkill.multiplierWeapon["DamageEnergy"]; break;
            case ((int) Weapon.DamageType.Explosive): rawDmg *= CombatSkill.multiplier["DamageExplosive"] + CombatSkill.multiplierWeapon["DamageExplosive"]; break;
        }

        return rawDmg;
    }
    /// <summary>
    /// Example: armor 50 gives 100/150, about 0.667; armor 0 gives 1, so the damage is unchanged.
    /// </summary>
    public static float CalculateDmgAfterArmorMultiplier(float armor)
    {
        return 100f / (100f + armor);
    }
    public static float CalculateDmgAfterResistMultiplier(float resist)
    {
        return 100f / (100f + resist);
    }
    /// <summary>
    /// Returns 0 for a null attacker or target, or for an unknown type. Armor and resist are
    /// scaled, then increased by flat bonuses. Explosive splits the damage half to armor and half
    /// to resist. Example: raw 100, armor 100, resist 0 gives 50×0.5 + 50×1 = 75.
    /// </summary>
    public static float CalculateDmg(float rawDmg, int type, ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null )
        {
            return 0;
        }
        float dmg = 0;

        rawDmg *= CombatSkill.multiplier["DamageHp"] + CombatSkill.multiplierWeapon["DamageHp"];

        float armorAdd = CombatSkill.multiplier["ArmorAdd"] + CombatSkill.multiplierWeapon["ArmorAdd"];
        float armorMultiply = CombatSkill.multiplier["ArmorMultiply"] + CombatSkill.multiplierWeapon["ArmorMultiply"];
        float resistAdd = CombatSkill.multiplier["ResistAdd"] + CombatSkill.multiplierWeapon["ResistAdd"];
        float resistMultiply = CombatSkill.multiplier["ResistMultiply"] + CombatSkill.multiplierWeapon["ResistMultiply"];

        float armor = t.armor * armorMultiply + armorAdd;
        float resist = t.resist * resistMultiply + resistAdd;

        switch (type)
        {
            case (int) Weapon.DamageType.Physical:

                dmg = rawDmg * CombatUtil.CalculateDmgAfterArmorMultiplier(armor);

                break;
            case (int) Weapon.DamageType.Energy:

                dmg = rawDmg * CombatUtil.CalculateDmgAfterResistMultiplier(resist);

                break;
            case (int) Weapon.DamageType.Explosive:

                float dmgHalf = rawDmg * 0.5f;
                
                dmg = dmgHalf * CombatUtil.CalculateDmgAfterArmorMultiplier(armor) + dmgHalf * CombatUtil.CalculateDmgAfterResistMultiplier(resist);

                break;
        }


        return dmg;
    }
    /// <summary>
    /// The penalty is 0.05 per row, summing the attacker's and the target's rows; rows 1 and 2 give
    /// 0.15, and both at row 0 give none.
    /// </summary>
    public static float CalculateRangePenalty(ShipCombat c, ShipCombat t)
    {
        if (c == null || t == null )
        {
            return 0;
        }
        float r = 0;
        int distance = c.row + t.row ;
        if ( distance > 0)
        {
            r = distance * 0.05f;
        }

        return r;
    }
    /// <summary>
    /// The range multiplier is clamped at 0, so it can cancel the penalty but never turn it into a
    /// bonus. The result is not clamped and may fall below 0 or rise above 1. The weapon must be
    /// non-null.
    /// </summary>
    public static float CalculateAccuracy(float baseAccuracy, ShipCombat c, ShipCombat t, Weapon weapon)
    {
        if (c == null || t == null )
        {
            return 0;
        }
        float r = CalculateRangePenalty(c, t);

        float rangePenalty = CombatSkill.multiplier["RangePenaltyAll"];
        
        if (weapon.damageType == (int) Weapon.DamageType.Physical)
        {
            rangePenalty *= CombatSkill.multiplier["RangePenaltyPhysical"];
        }
        else if (weapon.damageType == (int) Weapon.DamageType.Energy)
        {
            rangePenalty *= CombatSkill.multiplier["RangePenaltyEnergy"];
        }
        else if (weapon.damageType == (int) Weapon.DamageType.Explosive)
        {
            rangePenalty *= CombatSkill.multiplier["RangePenaltyExplosive"];
        }

        if (rangePenalty < 0) 
        {
            rangePenalty = 0f;
        }

        r *= rangePenalty;

        return baseAccuracy + c.accuracy - r - t.evasion  - t.defendEvasionBonus;
    }
    /// <summary>
    /// Adds 0.5 and truncates toward zero: 2.5 becomes 3, but −1.2 becomes 0.
    /// </summary>
    public static int toNearestInt(float value)
    {
        return (int) (value + 0.5);
    }

    /// <summary>
    /// A dmgType of 0 sums all weapons; any other value sums only weapons of that type.
    /// </summary>
    public static int GetTotalWeaponDamage(ShipCombat c, int dmgType = 0)
    {
        if (c == null)
        {
            return 0;
        }
        else if (c.shipEquips == null || c.shipEquips.Count == 0)
        {
            return 0;
        }

        var isAll = dmgType == 0;
        int sum =0;

        for (int i =0; i < c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null)
            {
                continue;
            }
            if (isAll == false && c.shipEquips[i].weapon.damageType != dmgType)
            {
                continue;
            }
            sum += c.shipEquips[i].damageFinal;
        }
        return sum ;
    }



    /// <summary>
    /// Example: currentAction 40, speed 20 gives (100−40)/20 = 3; a full or overfilled gauge gives
    /// 0.
    /// </summary>
    public static float CalculateTimeForAction(float currentAction, float speed)
    {
        var remainingAction = MAX_ACTION - currentAction;
        if (remainingAction < 0 )
        {
            return 0;
        }
        return remainingAction / speed;
    }
    /// <summary>
    /// A side holding at least 75% of armor plus resist decides the type; otherwise the result is
    /// Explosive, which marks mixed. Example: 80/20 gives Physical, 50/50 gives Explosive. With a
    /// total of 0, both ratios are NaN, the comparisons fail and Explosive results.
    /// </summary>
    public static int CalculateDominantArmorType(ShipCombat c)
    {
        float armor = c.armor;
        float resist = c.resist;

        float total = armor + resist;
        int armorType = 0;

        if (armor / total >= 0.75f)
        {
            armorType = (int) Weapon.DamageType.Physical;
        }
        else if (resist / total >= 0.75f)
        {
            armorType = (int) Weapon.DamageType.Energy;
        }
        else
        {
            armorType = (int) Weapon.DamageType.Explosive;
        }

        return armorType;
    }
    /// <summary>
    /// Only weapons selected for activation count, in running totals per type. A type wins when its
    /// total beats the best so far, so a tie keeps the earlier leader. Example: Physical 30, then
    /// Energy 20 and 20, gives Energy at 40. With nothing selected or an invalid ship, the result
    /// is 0.
    /// </summary>
    public static int CalculateDominantWeaponDamage(ShipCombat c)
    {
        int dmgType = 0;

        if (IsValidTarget(c) == false || c.shipEquips == null)
        {
            return dmgType;
        }

        int weaponDamagePhysical = 0;
        int weaponDamageEnergy = 0;
        int weaponDamageExplosive = 0;

        int bestDamage = 0;
        for ( int i = 0; i < c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null || c.shipEquips[i].isSelectedForActivation == false)
            {
                continue;
            }

            switch ((Weapon.DamageType) c.shipEquips[i].weapon.damageType)
            {
                case Weapon.DamageType.Physical : 
                    weaponDamagePhysical += c.shipEquips[i].damageFinal; 
                    if (weaponDamagePhysical > bestDamage)
                    {
                        bestDamage = weaponDamagePhysical;
                        dmgType = (int) Weapon.DamageType.Physical;
                    }

                    break;
                case Weapon.DamageType.Energy : 
                    weaponDamageEnergy += c.shipEquips[i].damageFinal; 
                    if (weaponDamageEnergy > bestDamage)
                    {
                        bestDamage = weaponDamageEnergy;
                        dmgType = (int) Weapon.DamageType.Energy;
                    }

                    break;
                case Weapon.DamageType.Explosive : 
                    weaponDamageExplosive += c.shipEquips[i].damageFinal; 
                    if (weaponDamageExplosive > bestDamage)
                    {
                        bestDamage = weaponDamageExplosive;
                        dmgType = (int) Weapon.DamageType.Explosive;
                    }

                    break;
            }
        }
        return dmgType;
    }

    /// <summary>
    /// Any type outside the three known ones falls back to "sfx_shielded".
    /// </summary>
    public static string GetShieldImpactSFX(int dmgType)
    {
        var sfxName = "sfx_shielded";
        switch ((Weapon.DamageType) dmgType)
        {
                case Weapon.DamageType.Physical : 
                    sfxName = "combat/weapons/sfx_zap_reverb"; 
                    break;
                case Weapon.DamageType.Energy : 
                    sfxName = "sfx_energy_dissipate"; 
                    break;
                case Weapon.DamageType.Explosive : 
                    sfxName = "sfx_energy_reverb"; 
                    break;
        }
        return sfxName;
    }

    public static float CalculateActionDelay(float currentSpeed, float maxAction)
    {
        return maxAction / currentSpeed;
    }
    /// <summary>
    /// Speed is raised to at least MIN_SHIP_SPEED. Speed 100 gives 0, 50 gives 1, and 5 is clamped
    /// to 10 and gives 9.
    /// </summary>
    public static float GetAttackSpeedDelayPercent(float speed)
    {
        if (speed < MIN_SHIP_SPEED)
        {
            speed = MIN_SHIP_SPEED;
        }
        return (100f / speed) - 1f;
    }
    public static float GetAttackSpeedDelay(float speed)
    {
        if (speed < MIN_SHIP_SPEED)
        {
            speed = MIN_SHIP_SPEED;
        }
        return (100f / speed);
    }

    /// <summary>
    /// Dead, deactivated or warping-in ships are not valid targets.
    /// </summary>
    public static bool IsValidTarget(ShipCombat c)
    {
        if (c == null || c.hp <= 0 || c.deactivated == true || c.isWarpingIn == true)
        {
            return false;
        }
        return true;
    }   

    /// <summary>
    /// Uses the same 75% thresholds as CalculateDominantArmorType. Explosive damage, mixed defences
    /// and a zero total are always Neutral.
    /// </summary>
    public static int CalculateDamageTypeEffectiveness(int dmgType, ShipCombat t)
    {
        int result = (int) DamageEffectiveness.Neutral;

        // null error protection, should have been check before this but.
        if (t == null)
        {
            return result;
        }

        float armor = t.armor;
        float resist = t.resist;
        float total = armor + resist;

        if (total == 0)
        {
            return (int) DamageEffectiveness.Neutral;
        }

        if (armor / total >= 0.75f)
        {
            if (dmgType == (int) Weapon.DamageType.Physical)
            {
                result = (int) DamageEffectiveness.Ineffective;
            }
            else if (dmgType == (int) Weapon.DamageType.Energy)
            {
                result = (int) DamageEffectiveness.Effective;
            }
        }
        else if (resist / total >= 0.75f)
        {
            if (dmgType == (int) Weapon.DamageType.Physical)
            {
                result = (int) DamageEffectiveness.Effective;
            }
            else if (dmgType == (int) Weapon.DamageType.Energy)
            {
                result = (int) DamageEffectiveness.Ineffective;
            }
        }

        return result;
    }

    /// <summary>
    /// Firing 1 weapon costs 40 and 2 weapons cost 75; any other count, including 0 or 3 or more,
    /// costs the full 100.
    /// </summary>
    public static float CalculateBasicAtkCooldown(int weaponsFired)
    {
        var actionCooldown = ACTION_COOLDOWN_MAX_ACTION;
        switch (weaponsFired)
        {
            case 1:
                actionCooldown *= 0.4f;
                break;
            case 2:
                actionCooldown *= 0.75f;
                break;
        }
        return actionCooldown;
    }

    /// <summary>
    /// Sums every weapon selected for activation, whatever its damage type.
    /// </summary>
    public static int CalculateSelectedWeaponDamage(ShipCombat c)
    {
        int damage = 0;
        
        if (c == null || c.shipEquips == null)
        {
            return damage;
        }

        for (int i =0; i < c.shipEquips.Count; i++)
        {
            if (c.shipEquips[i] == null || c.shipEquips[i].isSelectedForActivation == false)
            {
                continue;
            }
            damage += c.shipEquips[i].damageFinal;
        }

        return damage;
    }                        
}
