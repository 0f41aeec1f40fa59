/*
 * Config for a search event read from JSON, with a fuel cost and a localized name.
 */
using SimpleJSON;
using UnityEngine;
using LocalizationPackage;

public class SearchEvent
{
	public int id;
	public string name;
	public string image;
	public int fuel_cost;
	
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
		if(json["FuelCost"] != null){fuel_cost = json["FuelCost"].AsInt;}
		if(json["Image"] != null){image = json["Image"].Value;}
	}
	
	public string translatedName() {	
		string name = this.name;
		
		string sheet = "Stages"; 
		// The key is "EVENT" plus the id, so id 3 gives "EVENT3", looked up in the same "Stages"
		// sheet as resource node names.
		string key = "EVENT" + this.id;
		
		if ( key != "" && sheet != "") {
			name = Language.Get(key, sheet, name);
		}
		
		return name;
	}
}
