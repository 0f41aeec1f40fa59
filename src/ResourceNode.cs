/*
 * Static config for a map resource node, read from JSON: position, image, resource yield values
 * and collection time, plus a localized name lookup.
 */
using UnityEngine;
using SimpleJSON;
using LocalizationPackage;

public class ResourceNode 
{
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
	/// <summary>
	/// Stored as an int here, while PlayerResourceNode keeps its own collectionTime as a string.
	/// </summary>
	public int collectionTime;
	public string scene;

	// Access the Id field
	public int Id()
	{
		return id;
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Id"] != null){id = json["Id"].AsInt;}
		if(json["Name"] != null){name = json["Name"].Value;}
		if(json["X"] != null){x = json["X"].AsInt;}
		if(json["Y"] != null){y = json["Y"].AsInt;}
		if(json["Z"] != null){z = json["Z"].AsInt;}
		if(json["Image"] != null){image = json["Image"].Value;}
		if(json["ImageVersion"] != null){image_version = json["ImageVersion"].AsInt;}
		if(json["Description"] != null){description = json["Description"].Value;}
		if(json["ResourceType"] != null){resourceType = json["ResourceType"].AsInt;}
		if(json["ResourceBase"] != null){resourceBase = json["ResourceBase"].AsInt;}
		if(json["ResourcePerLvl"] != null){resourcePerLvl = json["ResourcePerLvl"].AsInt;}
		if(json["CollectionTime"] != null){collectionTime = json["CollectionTime"].AsInt;}
		if(json["Scene"] != null){scene = json["Scene"].Value;}
	}

	public string translatedName() {	
		string name = this.name;
		
		string sheet = "Stages"; 
		// The key is the prefix plus the id, so id 7 gives "RESOURCENODE7", looked up in the
		// "Stages" sheet. The stored name is passed to Language.Get as the third argument.
		string key = "RESOURCENODE" + this.id;
		
		if ( key != "" && sheet != "") {
			name = Language.Get(key, sheet, name);
		}
		
		return name;
	}
}
