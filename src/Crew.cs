/*
 * Crew extends Item with a crew type, title, dialog text and six stats: HP, shield, initiative,
 * evasion, accuracy and critical. init reads the shared Item fields first, then keys prefixed with
 * Crew, and replaces the thumbnail name and texture type that Item.init set. Each stat accessor
 * returns base + level × upgrade + rarity × perRarity as an unrounded float, treating a rarity
 * argument of 0 as the item's own rarity. translatedTitle looks the title up in the Crew
 * localization table.
 */
using SimpleJSON;
using UnityEngine;

public class Crew : Item
{

	public int crewType { get; private set; }

	public string iconNameFull { get; private set; }

	//HP
	public float hp { get; private set; }
	public float hpUpgrade { get; private set; }
	public float hpPerRarity { get; private set; }
	//Shield
	public float shield { get; private set; }
	public float shieldUpgrade { get; private set; }
	public float shieldPerRarity { get; private set; }
	public float inititative { get; private set; }
	public float inititativeUpgrade { get; private set; }
	public float inititativePerRarity { get; private set; }
    public float evasion { get; private set; }
    public float evasionUpgrade { get; private set; }
    public float evasionPerRarity { get; private set; }
    public float accuracy { get; private set; }
    public float accuracyUpgrade { get; private set; }
    public float accuracyPerRarity { get; private set; }
    public float critical { get; private set; }
    public float criticalUpgrade { get; private set; }
    public float criticalPerRarity { get; private set; }
    public string dialog { get; private set; }

	public string title  { get; private set; }

	/// <summary>
	/// Example: hp 200, hpUpgrade 15, hpPerRarity 20, level 4 and the rarity argument left at 0
	/// with stored rarity 3 gives 200 + 60 + 60 = 320.
	/// </summary>
	public float Hp(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0) nrarity = this.rarity;
		return this.hp + nlevel * this.hpUpgrade + nrarity * this.hpPerRarity;
	}

	public float Shield(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0) nrarity = this.rarity;
		return this.shield + nlevel * this.shieldUpgrade + nrarity * this.shieldPerRarity;
	}

	public float Initiative(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0) nrarity = this.rarity;
		return this.inititative + nlevel * this.inititativeUpgrade + nrarity * this.inititativePerRarity;
	}

    public float Accuracy(float nlevel = 1, float nrarity = 0)
    {
        if (nrarity == 0) nrarity = this.rarity;
        return this.accuracy + nlevel * this.accuracyUpgrade + nrarity * this.accuracyPerRarity;
    }

    public float Critical(float nlevel = 1, float nrarity = 0)
    {
        if (nrarity == 0) nrarity = this.rarity;
        return this.critical + nlevel * this.criticalUpgrade + nrarity * this.criticalPerRarity;
    }

    /// <summary>
    /// Unlike Engine.Evasion, this one includes a per-level term.
    /// </summary>
    public float Evasion(float nlevel = 1, float nrarity = 0)
    {
		if (nrarity == 0) nrarity = this.rarity;
        return this.evasion + nlevel * this.evasionUpgrade + nrarity * this.evasionPerRarity;
    }

	/// <summary>
	/// Declared without override, so only a Crew-typed call reaches this; a call through an Item
	/// reference runs Item.init alone.
	/// </summary>
	public void init(JSONNode json)
    {
        // Must run first: Item.init sets iconName and textureType, which the next three lines read
        // or overwrite.
        base.init(json);
        
        // Both names derive from the IconName key, e.g. icon c12 gives Thumb/c12 and full_c12; if
        // IconName was absent, concatenating with null leaves just the prefix.
        this.iconNameThumb = "Thumb/" + this.iconName;
        this.iconNameFull = "full_" + this.iconName;
        // Replaces the Equipment texture type that Item.init assigned.
        this.textureType = Utils.TextureType.Crew;

        if (json["Dialog"] != null)
        {
            this.dialog = (string)json["Dialog"];
        }
		// The title comes from CrewTitle, separate from the Name key used for the item name.
		if (json["CrewTitle"] != null)
		{
			this.title = (string)json["CrewTitle"];
		}
		if (json["CrewType"] != null)
		{
			this.crewType = json["CrewType"].AsInt;
		}
		if (json["CrewHp"] != null)
		{
			this.hp = json["CrewHp"].AsFloat;
		}
		if (json["CrewHpUpgrade"] != null)
		{
			this.hpUpgrade = json["CrewHpUpgrade"].AsFloat;
		}
		if (json["CrewHpPerRarity"] != null)
		{
			this.hpPerRarity = json["CrewHpPerRarity"].AsFloat;
		}
		if (json["CrewShield"] != null)
		{
			this.shield = json["CrewShield"].AsFloat;
		}
		if (json["CrewShieldUpgrade"] != null)
		{
			this.shieldUpgrade = json["CrewShieldUpgrade"].AsFloat;
		}
		if (json["CrewShieldPerRarity"] != null)
		{
			this.shieldPerRarity = json["CrewShieldPerRarity"].AsFloat;
		}
		if (json["CrewInitiative"] != null)
		{
			this.inititative = json["CrewInitiative"].AsFloat;
		}
		if (json["CrewInitiativeUpgrade"] != null)
		{
			this.inititativeUpgrade = json["CrewInitiativeUpgrade"].AsFloat;
		}
		if (json["CrewInitiativePerRarity"] != null)
		{
			this.inititativePerRarity = json["CrewInitiativePerRarity"].AsFloat;
		}
        if (json["CrewEvasion"] != null)
        {
            this.evasion = json["CrewEvasion"].AsFloat;
        }
        if (json["CrewEvasionUpgrade"] != null)
        {
            this.evasionUpgrade = json["CrewEvasionUpgrade"].AsFloat;
        }
        if (json["CrewEvasionPerRarity"] != null)
        {
            this.evasionPerRarity = json["CrewEvasionPerRarity"].AsFloat;
        }
		//CrewAccuracy
        if (json["CrewAccuracy"] != null)
        {
            this.accuracy = json["CrewAccuracy"].AsFloat;
        }
        if (json["CrewAccuracyUpgrade"] != null)
        {
            this.accuracyUpgrade = json["CrewAccuracyUpgrade"].AsFloat;
        }
        if (json["CrewAccuracyPerRarity"] != null)
        {
            this.accuracyPerRarity = json["CrewAccuracyPerRarity"].AsFloat;
        }
        if (json["CrewCritical"] != null)
        {
            this.critical = json["CrewCritical"].AsFloat;
        }
        if (json["CrewCriticalUpgrade"] != null)
        {
            this.criticalUpgrade = json["CrewCriticalUpgrade"].AsFloat;
        }
        if (json["CrewCriticalPerRarity"] != null)
        {
            this.criticalPerRarity = json["CrewCriticalPerRarity"].AsFloat;
        }
    }

	/// <summary>
	/// The key is CREW plus id plus _TITLE, e.g. CREW7_TITLE, in table Crew, with the raw title
	/// passed as the third argument. Neither string can be empty, so the check always passes and
	/// the lookup always runs.
	/// </summary>
	public string translatedTitle() {
		string localTitle = this.title;
		string table = "Crew";
		string lookupKey = "CREW" + this.id + "_TITLE";
		if (lookupKey != string.Empty && table != string.Empty) {
			localTitle = LocalizationPackage.Language.Get(lookupKey, table, this.title);
		}
		return localTitle;
	}
}
