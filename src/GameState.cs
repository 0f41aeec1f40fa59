/*
 * Holds process-wide session data as static fields: login tokens, the current player, language
 * choice, loaded config and version maps, server time, regen rates and graphics quality. The
 * language properties chain: selectedLang is mapped through Constants.SupportedLanguages to a
 * code, and that code is matched by name to a GnLanguageId member. SetEnergyRegenRate reads
 * GameState.me, so the player must be assigned before it is called. Session strings live in a
 * private Hashtable reachable only through SetSession and GetSession.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameState {
	public enum GameQuality { Low, Medium, High };

	public static bool 			useFacebookLogin 			= true;
	public static string 		token;
	public static string 		fbtoken;
	public static string 		calbeviaToken;
	public static Player 		me;
	public static PlayerPortal	mePortalFb					= null;
	public static PlayerPortal	mePortalCalbevia			= null;
	public static int 			version;
	
	public static string selectedLangId {
		get {
			// Languages outside the table fall back to the English code; for example Dutch gives
			// "EN", and both Chinese and ChineseSimplified give "ZH_CN".
			if(Constants.SupportedLanguages.ContainsKey(selectedLang)) {
				return Constants.SupportedLanguages[selectedLang];
			}
			return Constants.SupportedLanguages[SystemLanguage.English];
		}
	}
	
	public static GnLanguageId selectedCalbeviaLangId {
		get {
			// Compares each member name with the code exactly, so "ZH_CN" only matches a member
			// spelled that way; no match yields EN.
			foreach(GnLanguageId gnIds in Enum.GetValues(typeof(GnLanguageId))) {
				string gnId = gnIds.ToString();
				if(gnId == selectedLangId) {
					return gnIds;
				}
			}
			return GnLanguageId.EN;
		}
	}
	
	public static SystemLanguage		selectedLang				= SystemLanguage.English;
	public static string 				state="init";
	public static bool 					callPreload=false;
	
	public static string 				nextScene 					= null;
	
	public static List<PlayerPortal>	portals 					= new List<PlayerPortal>();
	public static string				deviceId					= string.Empty;
	
	public static Dictionary<string,int> versions 					= new Dictionary<string,int>();
	public static Dictionary<string,bool> configloaded 				= new Dictionary<string,bool>();
	public static Hashtable configs 								= new Hashtable();
	private static Hashtable session 								= new Hashtable();

	/// <summary>
	/// Tick zero, the earliest DateTime value.
	/// </summary>
	public static DateTime 	serverTime 								= new DateTime(0);
	public static double 	serverTimeStamp 						= 0;
	public static bool waitingServerResponse 						= false;

	public static double 	energyCountdown 						= 10001;
	public static double 	energyCountdownPvp  					= 10001;
	
	public static int 		fuelRegenRate							= 0;
	public static int 		energyRegenRate							= 0;

	public const string ACHIEVEMENT_REQ_REACH_LEVEL_X 				= "REACH_LEVEL_X";
	public const string ACHIEVEMENT_REQ_DEFEAT_X_ENEMIES			= "DEFEAT_X_ENEMIES";
	public const string ACHIEVEMENT_REQ_DEFEAT_X_PVP				= "DEFEAT_X_PVP";
	public const string ACHIEVEMENT_REQ_TRAIN_CREW_LEVEL			= "TRAIN_CREW_LEVEL";
	public const string ACHIEVEMENT_REQ_PROMOTE_CREW				= "PROMOTE_CREW";
	public const string ACHIEVEMENT_REQ_HAVE_X_SHIPS				= "REQ_HAVE_X_SHIPS";
	public const string ACHIEVEMENT_REQ_EARN_CREDIT					= "EARN_CREDIT";
	public const string ACHIEVEMENT_REQ_EARN_MINERAL				= "EARN_MINERAL";
	public const string ACHIEVEMENT_REQ_EARN_GAS					= "EARN_GAS";
	public const string ACHIEVEMENT_REQ_UNLOCK_RESOURCE_NODE		= "UNLOCK_RESOURCE_NODE";
	public const string ACHIEVEMENT_REQ_USE_EXPLORE_FUEL			= "USE_EXPLORE_FUEL";
	public const string ACHIEVEMENT_REQ_USE_PVP_FUEL				= "USE_PVP_FUEL";
	public const string ACHIEVEMENT_REQ_DAILY_LOGIN					= "DAILY_LOGIN";
	public const string ACHIEVEMENT_REQ_COMPLETE_DAILIES			= "COMPLETE_DAILIES";
	
	public const string ACHIEVEMENT_ARCHTYPE_DAILY					= "DAILY";
	public const string ACHIEVEMENT_ARCHTYPE_LONGTERM				= "LONGTERM";
	public const string ACHIEVEMENT_ARCHTYPE_SOCIAL					= "SOCIAL";
	public const string ACHIEVEMENT_ARCHTYPE_SOCIAL2				= "SOCIAL2";
	public const string ACHIEVEMENT_ARCHTYPE_OBJECTIVE				= "OBJECTIVE";
	
	public static void SetEnergyRegenRate() {
		// Throws NullReferenceException if me has not been set; any memberLevel above zero takes
		// the VIP rates.
		if(GameState.me.memberLevel > 0) {
			fuelRegenRate = Constants.FUEL_REGEN_VIP;
			energyRegenRate = Constants.ENERGY_REGEN_VIP;
		}
		else {
			fuelRegenRate = Constants.FUEL_REGEN;
			energyRegenRate = Constants.ENERGY_REGEN;
		}
	}

	public static GameQuality quality= GameQuality.Low;
	public static bool 	googlePlayServiceInitialized 	= false;
	
	public static void SetQuality(GameQuality q){
		// Only antiAliasing differs between levels; pixel light count stays 1 and vSync stays off.
		// A value outside the enum matches no case but is still stored in quality.
		switch (q){
			case GameQuality.Low:
				QualitySettings.pixelLightCount = 1;
				QualitySettings.vSyncCount      = 0;
				QualitySettings.antiAliasing    = 0;
				break;
			case GameQuality.Medium:
				QualitySettings.pixelLightCount = 1;
				QualitySettings.vSyncCount      = 0;
				QualitySettings.antiAliasing    = 1;
				break;
			case GameQuality.High:
				QualitySettings.pixelLightCount = 1;
				QualitySettings.vSyncCount      = 0;
				QualitySettings.antiAliasing    = 2;
				break;
		}
		GameState.quality = q;
	}

	public static bool isPaused = false;
	public static Dictionary<long,string> aiShipNameList = new Dictionary<long, string>();
	
	public static void SetSession(string k, string v){
		// Writing an existing key replaces its value; a null key throws.
		session[k]=v;
	}
	public static string GetSession(string k){
		// Hashtable returns null for a missing key, so unknown keys give null rather than
		// throwing.
		return session[k] as string;
	}
}
