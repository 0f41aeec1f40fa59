/*
 * Builds one piece of ship equipment from its JSON record in the GameEquipmentData table, copying
 * each stat only when its key is present, so absent keys keep the property's default.
 * GameEquipmentData.initData must have loaded the table first; otherwise getData returns null and
 * only Level and IsSelectedForActivation are set.
 */
using System;
using UnityEngine;
using SimpleJSON;
public class GameEquipment {
	#region Enum
	public enum DamageType {
		None 		= 0,
		Physical 	= 1,
		Energy 		= 2,
		Explosive	= 3
	}
	
	/// <summary>
	/// Numbered from 1, so an int of 0 matches no member; Constants.ITEM_PARTS_TYPES lists every
	/// member but Aux.
	/// </summary>
	public enum EquipmentType {
		Weapon 	= 1,
		Armor 	= 2,
		Engine 	= 3,
		Shield 	= 4,
		Aux 	= 5
	}
	#endregion Enum
	
	public GameEquipment() {
		this.IsSelectedForActivation = false;
	}
	
	public GameEquipment(int id, int level) {
		this.Level = level;
		
		SimpleJSON.JSONNode node = GameEquipmentData.Instance.getData(id);
		if(node != null) {
			if(node["Id"] != null) {
				this.Id = node["Id"].AsInt;
			}
			
			
			if(node["BaseDmg"] != null) {
				this.Damage = node["BaseDmg"].AsInt;
			}
			// Level scaling is added on top of BaseDmg: with BaseDmg 10, DmgPerLevel 2 and level
			// 3, Damage is 10 + 2 * 3 = 16; without BaseDmg it starts from 0.
			if(node["DmgPerLevel"] != null) {
				this.DmgPerLevel = node["DmgPerLevel"].AsInt;
				this.Damage += DmgPerLevel * level;
			}
			
			if(node["Type"] != null) {
				this.Type = node["Type"].AsInt;
			}
			
			if(node["DmgType"] != null) {
				this.DmgType = node["DmgType"].AsInt;
			}
			
			if(node["Name"] != null) {
				this.Name = (string)node["Name"];
			}
			
			if(node["IconName"] != null) {
				this.IconName = (string)node["IconName"];
			}
			
			if(node["CoolDown"] != null) {
				this.Cooldown = node["CoolDown"].AsInt;
			}
			
			if(node["ChargeCost"] != null) {
				this.ChargeCost = node["ChargeCost"].AsInt;
			}
			
			if(node["Range"] != null) {
				this.Range = node["Range"].AsInt;
			}
			
			if(node["Accuracy"] != null) {
				this.Accuracy = node["Accuracy"].AsFloat;
			}
			
			if(node["IsActivatableInCombat"] != null) {
				this.IsActivatableInCombat = node["IsActivatableInCombat"].AsBool;
			}
		}
		
		this.IsSelectedForActivation = false;
	}
	
    public int Id { get; set; }
    public int Type { get; set; }
    public string Name { get; set; }
    public string IconName { get; set; }
    public int Level { get; set; }
    public int Cooldown { get; set; }
    public int Damage { get; set; }
    public int DmgPerLevel { get; set; }
    public int ChargeCost { get; set; }
    public int DmgType { get; set; }				////energy, physical, etc
    public int Range { get; set; }
    public float Accuracy { get; set; }
    public int SlotId { get; set; }
	public bool IsSelectedForActivation { get; set; }
	public bool IsActivatableInCombat { get; set; }
	/// <summary>
	/// SlotId and TurnsRequiredForCooldown are not set by either constructor, so they stay 0 until
	/// assigned.
	/// </summary>
	public int TurnsRequiredForCooldown { get; set; }
} // class
