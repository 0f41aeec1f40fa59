using UnityEngine;
using System.Collections;
using SimpleJSON;

/// <summary>
/// The list of asset bundles and the version they make up. Art is not shipped as bundles here
/// (Utils loads it from Resources or uses a blank placeholder), so the list is empty at version 0
/// and the preload screen has nothing to download.
/// </summary>
public static class AssetBundleManager
{
	// {"version":int,"bundles":[{"f":file name,"v":version}]}
	const string MANIFEST = "{\"version\":0,\"bundles\":[]}";

	public static JSONClass assetsList;
	// File name to version, one entry per element of assetsList["bundles"].
	public static Hashtable bundlesHashTable = new Hashtable();
	public static int latestVersion;

	public static void InitAssetBundle()
	{
		assetsList = JSON.Parse(MANIFEST) as JSONClass;
		latestVersion = assetsList["version"].AsInt;
		bundlesHashTable.Clear();
		for (int i = 0; i < assetsList["bundles"].Count; i++)
		{
			JSONNode bundle = assetsList["bundles"][i];
			bundlesHashTable[bundle["f"].Value.ToLower()] = bundle["v"].AsInt;
		}
	}
}
