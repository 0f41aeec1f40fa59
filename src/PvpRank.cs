using UnityEngine;
using SimpleJSON;

public class PvpRank 
{
	public int id;
	public string title;
	public string icon;
	public int point;
	
	// Access the Id field
	public int Id()
	{
		return id;
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Id"] != null){id = json["Id"].AsInt;}
		// The string cast yields the node's text; a present field always overwrites the title.
		if(json["Title"] != null){title =  (string)json["Title"];}
		if(json["Icon"] != null){icon = (string)json["Icon"];}
		if(json["Point"] != null){point = json["Point"].AsInt;}
	}
}
