/*
 * Rarity tiers and their lookups: an enum of levels 1 to 9, static tables of display names and
 * level caps keyed by the same ints, and per-rarity config fields filled from JSON by init.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class Rarity
{
	public enum RarityLevel{
		Standard = 1,
		Advanced = 2,
		Elite = 3,
		Uncommon = 4,
		Rare = 5,
		Epic = 6,
		Legendary = 7,
		Relic = 8,
		Infinity = 9
	}
	
	public static int MIN_CREW_EVOLVE_RARITY = 1;
	public static int MAX_CREW_EVOLVE_RARITY = 7; //Maximum value of the rarity of an evolving crew
	
	public static int MIN_PARTS_EVOLVE_RARITY = 1;
	public static int MAX_PARTS_EVOLVE_RARITY = 5; //Maximum value of the rarity of an evolving item
	
	/// <summary>
	/// Keys match the RarityLevel values. GetRarityName indexes this table directly, so an unknown
	/// rarity throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<int,string> RarityName = new Dictionary<int, string>() { {1, "Standard" }, {2, "Advanced"}, {3, "Elite"}, {4,"Uncommon"}, {5, "Rare"}, {6,"Epic"}, {7,"Legendary"}, {8,"Relic"}, {9, "Infinity"}};
	/// <summary>
	/// The cap rises by 5 per tier, from 20 at rarity 1 to 60 at rarity 9.
	/// </summary>
	public static Dictionary<int,int> MaxLevel = new Dictionary<int, int>() { {1, 20}, {2,25}, {3,30}, {4,35}, {5,40}, {6,45}, {7,50}, {8,55}, {9, 60}};

	public int id;
	public string name;
	public int costToEnhance;
	public int maxLevel;
	public int progressPoints;
	public float dropRate;
	public float dropRateVip;	

	public static string GetRarityName(int rarity)
	{
		return RarityName[rarity];
	}

	public static string GetRaritySprite(int rarity)
	{
		string StarIcon = "bronze_star";
		// Rare and above get gold, Elite and Uncommon get silver, and lower values get bronze. For
		// example, rarity 4 gives silver_star.
		if (rarity >= (int)RarityLevel.Rare)
			StarIcon = "gold_star";
		else if (rarity >= (int)RarityLevel.Elite)
			StarIcon = "silver_star";
		
		return StarIcon;
	}
	
	public static int GetMaxLevel(int rarity)
	{
		// An unknown rarity is logged and returns 10 instead of throwing, unlike GetRarityName.
		if (MaxLevel.ContainsKey(rarity)) 
			return MaxLevel[rarity];
		
		Debug.Log("Unknown RARITY LEVEL " + rarity);
		return 10;//Default
	}

	// Access the Id field
	public int Id()
	{
		return id;
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Id"] != null){id = json["Id"].AsInt;}
		if(json["Name"] != null){name = (string)json["Name"];}
		if(json["CostToEnhance"] != null){costToEnhance = json["CostToEnhance"].AsInt;}
		if(json["MaxLevel"] != null){maxLevel = json["MaxLevel"].AsInt;}
		if(json["ProgressPoints"] != null){progressPoints = json["ProgressPoints"].AsInt;}
		if(json["DropRate"] != null){dropRate = json["DropRate"].AsFloat;}
		if(json["DropRateVip"] != null){dropRateVip = json["DropRateVip"].AsFloat;}
	}
}
