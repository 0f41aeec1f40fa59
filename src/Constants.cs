/*
 * Holds game-wide settings in one static class: fixed identifiers, store and server paths,
 * translation sheet names, regen and cap values, threat-level multipliers and the language-code
 * table. Members declared const are fixed at compile time, while the static fields can be
 * reassigned while running. GameState reads SupportedLanguages to resolve the language code and
 * the FUEL_REGEN and ENERGY_REGEN pairs to set regen rates. ITEM_PARTS_TYPES is built from
 * GameEquipment.EquipmentType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Constants {
	
	/// <summary>
	/// Only CREDITS is given a value and the rest follow in order, so EXPLORE_FUEL is 2 and GAS is
	/// 6.
	/// </summary>
	public enum RESOURCE_TYPE {CREDITS=1, EXPLORE_FUEL, PVP_FUEL, MINERAL, UNOBTAINIUM, GAS}
	public const bool IsTestBuild = false;
	
	public const string GameTitle				= "Star Battleships";
	public const string SupportEmail			= "support@studio.example";
	public const string GeneralDownloadURL		= "https://portal.studio.example/game/starbattleships";
	public const string AndroidDownloadURL		= "market://details?id=com.example.starbattleships";
	public const string IOSDownloadURL			= "https://itunes.apple.com/app/idYOUR_APP_ID";
	public const string AppURL 					= "https://web.studio.example/";

	public const string BundlesPath				= "bundles/u5.6/android/";
	public const string StaticServerURL 		= "https://static.studio.example/bg/";

	public const string BundlesExt				= ".android.class";
	public const string CalbeviaTwitterID 		= "YOUR_TWITTER_ID";
	public const string CalbeviaFacebookPageID 	= "YOUR_FACEBOOK_PAGE_ID";
	public const string GameFacebookPageID 	= "YOUR_GAME_FACEBOOK_PAGE_ID";
	
	public const string PLATFORM_FB = "FB";
	public const string PLATFORM_GB = "GB";
	public const string PLATFORM_DEVICE = "DEV";

	public const string TRANSLATION_SHEET_GENERAL			= "General";
	public const string TRANSLATION_SHEET_GAME_TERMS		= "Game Terms";
	public const string TRANSLATION_SHEET_WEAPONS			= "Weapons";
	public const string TRANSLATION_SHEET_PARTS				= "Parts";
	public const string TRANSLATION_SHEET_CREW				= "Crew";
	public const string TRANSLATION_SHEET_CREW_SKILLS		= "Crew Skills";
	public const string TRANSLATION_SHEET_GACHA				= "Gacha";
	public const string TRANSLATION_SHEET_RESOURCE_SHOP		= "ResourceShop";
	public const string TRANSLATION_SHEET_STAGES			= "Stages";
	public const string TRANSLATION_SHEET_SHIPS_N_SPECIALS	= "Ships and Specials";

	public const int 	PURCHASED_GACHA_ITEM_ACHIEVEMENT_ID		= 2;
	public const int 	PURCHASED_GACHA_CREW_ACHIEVEMENT_ID		= 3;
	public const int 	PURCHASED_GACHA_GUARANTEE_MAX_QTY		= 10;

	/// <summary>
	/// FUEL_CAP, PackageVersion and PVP_FUEL_CAP are static rather than const, so they can be
	/// reassigned at runtime, unlike the const members beside them.
	/// </summary>
	public static int 	FUEL_CAP			= 120;
	/// <summary>
	/// GameState.SetEnergyRegenRate picks the _VIP values when the player's memberLevel is above
	/// zero; because each VIP value equals its regular one, both branches give the same rates.
	/// </summary>
	public const int 	FUEL_REGEN			= 300;
	public const int 	FUEL_REGEN_VIP		= 300;
	public static int 	PackageVersion		= 188;
	public static int 	PVP_FUEL_CAP		= 10;
	public const int 	ENERGY_REGEN		= 1800;
	public const int 	ENERGY_REGEN_VIP	= 1800;
	
	// About Browser Language
	public static Dictionary<SystemLanguage, string> SupportedLanguages = new Dictionary<SystemLanguage, string>() {
		{SystemLanguage.English, "EN"},
		{SystemLanguage.Chinese, "ZH_CN"},
		{SystemLanguage.ChineseTraditional, "ZH_TW"},
		{SystemLanguage.ChineseSimplified, "ZH_CN"},
		{SystemLanguage.Japanese, "JA"},
		{SystemLanguage.Korean, "KO"},
		{SystemLanguage.Indonesian, "ID"},
		{SystemLanguage.German, "DE"},
		{SystemLanguage.French, "FR"},
		{SystemLanguage.Italian, "IT"},
		{SystemLanguage.Spanish, "ES"},
		{SystemLanguage.Thai, "TH"},
		{SystemLanguage.Russian, "RU"},
		{SystemLanguage.Polish, "PL"}
	};


	/// <summary>
	/// A shared French culture; the second argument true lets the user's own regional overrides
	/// apply to its number and date formats.
	/// </summary>
	public static IFormatProvider CULTURE = new CultureInfo("fr-FR", true);

	//level a player must reach before Livechat is available
	public static int			CHAT_MIN_LEVEL		= 1;
	public static int			CHAT_HISTORY		= 35;
	
	///THREAT LEVEL MULTIPLIER
	//PLAYER INFAMY
	public static float 	THREAT_LEVEL_INFAMY_MULTIPLIER 			= 1;
	//PLAYER
	public static float 	THREAT_LEVEL_PLAYER_MAX_LEVEL			= 70;
	public static float 	THREAT_LEVEL_PLAYER_LEVEL_MULTIPLIER 	= 5;
	// PLAYER-SHIP COUNT
	public static float 	THREAT_LEVEL_SHIP_COUNT_MULTIPLIER 		= 500;
	//PLAYER-SHIP-LEVEL
	public static float 	THREAT_LEVEL_SHIP_LEVEL_MULTIPLIER 		= 1;
	//PLAYER-SHIP-EQUIPMENT-LEVEL
	public static float 	THREAT_LEVEL_ITEM_LEVEL_MULTIPLIER 		= 0.5f;
	
	/// <summary>
	/// GetHashCode on an int-backed enum returns its underlying value, so this array is {2, 4, 3,
	/// 1}: Armor, Shield, Engine and Weapon, leaving out Aux.
	/// </summary>
	public static int[] 	ITEM_PARTS_TYPES						= { GameEquipment.EquipmentType.Armor.GetHashCode(),
																		GameEquipment.EquipmentType.Shield.GetHashCode(),
																		GameEquipment.EquipmentType.Engine.GetHashCode(),
																		GameEquipment.EquipmentType.Weapon.GetHashCode()
																	};

	public static bool PROMOTION_ACTIVE = false;
}
