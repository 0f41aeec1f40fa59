/*
 * Holds one map node read from a SimpleJSON node, with position, image and resource fields, and
 * looks up its localized name.
 */
using UnityEngine;
using SimpleJSON;

public class StageNode {
    public int id;
    public string name;
    public string image;
    public int image_version;
    public string description;
    public int x;
    public int y;
    public int z;
    public int resourceType;
    public int resourceBase;
    public int resourcePerLvl;
    public int collectionTime;
    
    public StageNode() {
    }
	
	public int Id(){
		return id;
	}
	
	/// <summary>
	/// Each field is set only when its key is present; ImageVersion fills image_version.
	/// </summary>
	public void init(JSONNode json) {
		if (json ["Id"] != null) {
			id = json ["Id"].AsInt;
		}
		if (json ["Name"] != null) {
			name = json ["Name"].Value;
		}
		if (json ["X"] != null) {
			x = json ["X"].AsInt;
		}
		if (json ["Y"] != null) {
			y = json ["Y"].AsInt;
		}
		if (json ["Z"] != null) {
			z = json ["Z"].AsInt;
		}
		if (json ["Image"] != null) {
			image = json ["Image"].Value;
		}
		if (json ["ImageVersion"] != null) {
			image_version = json ["ImageVersion"].AsInt;
		}
		if (json ["Description"] != null) {
			description = json ["Description"].Value;
		}
		if (json ["ResourceType"] != null) {
			resourceType = json ["ResourceType"].AsInt;
		}
		if (json ["ResourceBase"] != null) {
			resourceBase = json ["ResourceBase"].AsInt;
		}
		if (json ["ResourcePerLvl"] != null) {
			resourcePerLvl = json ["ResourcePerLvl"].AsInt;
		}
		if (json ["CollectionTime"] != null) {
			collectionTime = json ["CollectionTime"].AsInt;
		}
	}
    
    /// <summary>
    /// Shares the "Stages" sheet with Stage but uses the key STAGENODE&lt;id&gt;, so id 3 gives
    /// STAGENODE3 and node keys cannot collide with stage keys. The stored name is passed as the
    /// third argument.
    /// </summary>
    public string translatedName() {
		string baseText = name;
		string prefix = "Stages";
		string key = "STAGENODE" + id;
		
		if (key != string.Empty && prefix != string.Empty) {
			baseText = LocalizationPackage.Language.Get(key, prefix, baseText);
		}
		return baseText;
	}
}
