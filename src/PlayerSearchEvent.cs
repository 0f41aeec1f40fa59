/*
 * A player's instance of a search event. init copies the sector, cell, start time and event id
 * from JSON, then links the matching SearchEvent from GameState.configs["SearchEvent"].
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class PlayerSearchEvent
{
	public int searchEventId;
	public int sectorId;
	public string startTime;
	public int cellId;
	public SearchEvent searchEvent;
	
	public void init(JSONNode json)
	{
		if(json["SearchEventId"] != null){searchEventId = json["SearchEventId"].AsInt;}
		if(json["SectorId"] != null){sectorId = json["SectorId"].AsInt;}
		if(json["CellId"] != null){cellId = json["CellId"].AsInt;}
		if(json["StartTime"] != null){startTime = json["StartTime"].Value;}
		
		SetSearchEvent(searchEventId);
	}
	
	public void SetSearchEvent(int searchEventId)
	{
		Hashtable searchEvents = GameState.configs["SearchEvent"] as Hashtable;
		// An unknown id leaves searchEvent as it was, which is null if it was never set.
		if(!searchEvents.ContainsKey(searchEventId))
		{
			return;
		}
		searchEvent = searchEvents[searchEventId] as SearchEvent;
	}
	
}
