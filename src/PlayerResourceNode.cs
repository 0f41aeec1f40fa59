/*
 * Holds one player-owned resource node read from JSON and links it to its shared config entries.
 * init copies the fields that are present, then resolves resourceNodeId and invadeStageId against
 * the GameState.configs tables.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;


public class PlayerResourceNode
{
	public int resourceNodeId;
	public int level;
	/// <summary>
	/// Kept as the raw JSON string, while ResourceNode.collectionTime is an int.
	/// </summary>
	public string collectionTime;
	public int invadeStageId;
	public string invadeTime;
	public ResourceNode resourceNode;
	public Stage invadeStage;
	
	public void init(JSONNode json)
	{
		if(json["ResourceNodeId"] != null){resourceNodeId = json["ResourceNodeId"].AsInt;}
		if(json["Level"] != null){level = json["Level"].AsInt;}
		if(json["CollectionTime"] != null){collectionTime = json["CollectionTime"].Value;}
		if(json["InvadeStageId"] != null){invadeStageId = json["InvadeStageId"].AsInt;}
		if(json["InvadeTime"] != null){invadeTime = json["InvadeTime"].Value;}
		// Must run after the field reads so the lookups use the parsed ids. An absent key leaves
		// the id at 0.
		SetResourceNode(resourceNodeId);
		SetInvadeStage(invadeStageId);
	}
	
	public void SetResourceNode(int resourceNodeId)
	{
		Hashtable resourceNodes = GameState.configs["ResourceNode"] as Hashtable;
		// An id missing from the table leaves resourceNode unchanged, which is null if it was
		// never set.
		if(!resourceNodes.ContainsKey(resourceNodeId))
		{
			return;
		}
		resourceNode = resourceNodes[resourceNodeId] as ResourceNode;
	}

	public void SetInvadeStage(int invadeStageId)
	{
		Hashtable stages = GameState.configs["Stage"] as Hashtable;
		if(!stages.ContainsKey(invadeStageId))
		{
			return;
		}
		invadeStage = stages[invadeStageId] as Stage;
	}
}
