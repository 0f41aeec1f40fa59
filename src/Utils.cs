using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LocalizationPackage;

/// <summary>
/// Shared helpers: canvas groups, logging, stat names, threat levels, and loading of textures,
/// models and space scenes. Art that is not in Resources is a blank placeholder (nothing is
/// downloaded).
/// </summary>
public static class Utils
{
	public enum TextureType { Standard, Ship, Crew, Equipment, Skill }

	public enum GameObjectType { Ship }

	// Loaded textures by Resources path, so each is made once.
	static Dictionary<string, Texture> textureCache = new Dictionary<string, Texture>();

	// Bumped by ResetIconTextureDownloadingQueue; a queued load that sees another value was dropped.
	static int iconQueueGeneration = 0;

	// Stats shown as a share of 1 (0.85 is 85%).
	static readonly string[] PERCENT_STATS = { "Accuracy", "Evasion", "Critical" };

	public static void ShowCanvasGroup(CanvasGroup canvasGroup)
	{
		if (canvasGroup == null) return;
		canvasGroup.alpha = 1;
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
	}

	public static void HideCanvasGroup(CanvasGroup canvasGroup)
	{
		if (canvasGroup == null) return;
		canvasGroup.alpha = 0;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}

	public static void DebugLog(object message)
	{
		Debug.Log(message);
	}

	public static void DebugLogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	/// <summary>
	/// Destroys every child of the holder; the holder itself stays.
	/// </summary>
	public static void DestroyChildren(GameObject holder)
	{
		if (holder == null) return;
		Transform t = holder.transform;
		for (int i = t.childCount - 1; i >= 0; i--)
		{
			Object.Destroy(t.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Stat keys such as "Power Cost" are looked up as "POWER_COST" in the Game Terms sheet; the key
	/// itself is the fallback.
	/// </summary>
	public static string translatedItemStatName(string statKey)
	{
		if (string.IsNullOrEmpty(statKey)) return string.Empty;
		return Language.Get(statKey.ToUpper().Replace(' ', '_'), "Game Terms", statKey);
	}

	/// <summary>
	/// Accuracy, evasion and critical are fractions and show as whole percents; other stats show as
	/// numbers with group separators and at most two decimals.
	/// </summary>
	public static string FormatStats(string statKey, float value)
	{
		if (System.Array.IndexOf(PERCENT_STATS, statKey) >= 0)
		{
			return value.ToString("P0");
		}
		return value.ToString("#,0.##");
	}

	public static void UpdateButtonTranslationText(Button button, string key, string sheet, string defaultText, bool toUpper)
	{
		if (button == null) return;
		Text label = button.GetComponentInChildren<Text>();
		if (label == null) return;
		string text = Language.Get(key, sheet, defaultText);
		label.text = toUpper ? text.ToUpper() : text;
	}

	/// <summary>
	/// Crew (item) level after gaining xp, on the item curve; a level never goes down.
	/// </summary>
	public static int CheckLevelUp2(int level, int xp)
	{
		return Mathf.Max(level, Level.GetLevelByXp2(xp));
	}

	#region Threat level
	/// <summary>
	/// The player's own share: infamy and capped level, weighted by the server properties.
	/// </summary>
	public static float CalculatePlayerLevelThreatLevel()
	{
		if (GameState.me == null) return 0;
		return GameState.me.GetBaseThreatLevel();
	}

	/// <summary>
	/// One ship: a fixed share per ship, its level, and the levels of the items equipped on it.
	/// </summary>
	public static float CalculateShipThreatLevel(PlayerShip ship)
	{
		if (ship == null) return 0;
		float itemLevels = 0;
		if (GameState.me != null)
		{
			foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
			{
				PlayerInventory item = entry.Value;
				if (item.shipId == ship.id && item.status == (int)PlayerInventory.EquipStatus.Ship)
				{
					itemLevels += item.level;
				}
			}
		}
		return ShipThreatLevel(ship, itemLevels);
	}

	/// <summary>
	/// As CalculateShipThreatLevel, but counts the hangar's unsaved loadout.
	/// </summary>
	public static float CalculateHangarShipThreatLevel(PlayerShip ship, Dictionary<long, EquipmentItem> equipmentItems)
	{
		if (ship == null) return 0;
		float itemLevels = 0;
		if (equipmentItems != null)
		{
			foreach (KeyValuePair<long, EquipmentItem> entry in equipmentItems)
			{
				EquipmentItem item = entry.Value;
				if (item.isEquipped && item.shipId == ship.id && item.inventory != null)
				{
					itemLevels += item.inventory.level;
				}
			}
		}
		return ShipThreatLevel(ship, itemLevels);
	}

	static float ShipThreatLevel(PlayerShip ship, float itemLevels)
	{
		return Constants.THREAT_LEVEL_SHIP_COUNT_MULTIPLIER
			+ ship.level * Constants.THREAT_LEVEL_SHIP_LEVEL_MULTIPLIER
			+ itemLevels * Constants.THREAT_LEVEL_ITEM_LEVEL_MULTIPLIER;
	}
	#endregion

	#region Textures, models and scenes
	static string TextureFolder(TextureType type)
	{
		switch (type)
		{
			case TextureType.Ship: return "Textures/Ships/";
			case TextureType.Crew: return "Textures/Crew/";
			case TextureType.Equipment: return "Textures/Equipment/";
			case TextureType.Skill: return "Textures/Skills/";
			default: return "Textures/";
		}
	}

	/// <summary>
	/// The texture at that Resources path; where there is none, a blank texture named after it.
	/// </summary>
	static Texture LoadTexture(string path, string textureName)
	{
		Texture tex;
		if (textureCache.TryGetValue(path, out tex) && tex != null) return tex;
		tex = Resources.Load(path) as Texture2D;
		if (tex == null)
		{
			tex = new Texture2D(2, 2);
		}
		tex.name = textureName;
		textureCache[path] = tex;
		return tex;
	}

	/// <summary>
	/// Puts the texture on the image and enables it; with no image it only loads (preload). A queued
	/// load starts a frame later and is dropped by ResetIconTextureDownloadingQueue.
	/// </summary>
	public static IEnumerator SetTextureAssetBundle(string textureName, RawImage target, TextureType type, bool bQueueDownload = false, bool bAnimateTextureChange = false)
	{
		if (string.IsNullOrEmpty(textureName)) yield break;

		if (bQueueDownload)
		{
			int generation = iconQueueGeneration;
			yield return null;
			if (generation != iconQueueGeneration) yield break;
		}

		Texture tex = LoadTexture(TextureFolder(type) + textureName, textureName);
		if (target == null) yield break;

		target.texture = tex;
		target.enabled = true;

		if (bAnimateTextureChange)
		{
			Color color = target.color;
			float alpha = color.a;
			for (float t = 0; t < 0.3f && target != null; t += Time.deltaTime)
			{
				color.a = alpha * t / 0.3f;
				target.color = color;
				yield return null;
			}
			if (target != null)
			{
				color.a = alpha;
				target.color = color;
			}
		}
	}

	public static void ResetIconTextureDownloadingQueue()
	{
		iconQueueGeneration++;
	}

	/// <summary>
	/// A new instance of the model; the caller places it.
	/// </summary>
	public static GameObject GetGameObject(string prefabName, GameObjectType type)
	{
		GameObject prefab = Resources.Load("Ships/" + prefabName) as GameObject;
		GameObject go = prefab != null ? Object.Instantiate(prefab) as GameObject : new GameObject();
		go.name = prefabName;
		return go;
	}

	/// <summary>
	/// Places the backdrop under the holder at that local position.
	/// </summary>
	public static IEnumerator GetSpaceSceneAssetBundle(string sceneName, GameObject holder, Vector3 position)
	{
		GameObject prefab = Resources.Load("SpaceScenes/" + sceneName) as GameObject;
		GameObject scene = prefab != null ? Object.Instantiate(prefab) as GameObject : new GameObject();
		scene.name = sceneName;
		if (holder != null)
		{
			scene.transform.SetParent(holder.transform, false);
		}
		scene.transform.localPosition = position;
		yield return null;
	}

	/// <summary>
	/// Swaps, on the model's materials, the main texture named currentTextureName for the skin
	/// texture.
	/// </summary>
	public static IEnumerator SetSimpleShipTexture(string skinTextureName, string currentTextureName, GameObject model)
	{
		if (model == null || string.IsNullOrEmpty(skinTextureName) || skinTextureName == currentTextureName) yield break;
		SwapMainTexture(model, currentTextureName, LoadTexture("Textures/ShipSkins/" + skinTextureName, skinTextureName));
	}

	/// <summary>
	/// As SetSimpleShipTexture, on the debris model of a combat ship.
	/// </summary>
	public static IEnumerator GetShipTextureAssetBundle(string skinTextureName, string currentTextureName, FracturedObject fractured)
	{
		if (fractured == null || string.IsNullOrEmpty(skinTextureName) || skinTextureName == currentTextureName) yield break;
		SwapMainTexture(fractured.gameObject, currentTextureName, LoadTexture("Textures/ShipSkins/" + skinTextureName, skinTextureName));
	}

	static void SwapMainTexture(GameObject model, string currentTextureName, Texture newTexture)
	{
		foreach (Renderer rend in model.GetComponentsInChildren<Renderer>())
		{
			foreach (Material mtl in rend.materials)
			{
				Texture mTexture = mtl.GetTexture("_MainTex");
				if (mTexture != null && mTexture.name == currentTextureName)
				{
					mtl.SetTexture("_MainTex", newTexture);
				}
			}
		}
	}
	#endregion
}
