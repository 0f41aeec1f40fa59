/*
 * Keeps equipment JSON records in a dictionary keyed by Id, reached through a singleton component
 * that is found or created on first use.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GameEquipmentData : MonoBehaviour {

	private static GameEquipmentData instance;
	private Dictionary<int,JSONNode> data = null;

    // Use this for initialization
    void Awake () {
    }

    public static GameEquipmentData Instance {
        get {
            if(instance == null) {
                // Reuses an instance already in the scene; only one created here is marked to
                // survive scene loads.
                instance = FindObjectOfType(typeof(GameEquipmentData)) as GameEquipmentData;
                if(instance == null) {
                    GameObject go = new GameObject();
                    instance = go.AddComponent<GameEquipmentData>();
                    DontDestroyOnLoad(go);
                }
            }

            return instance;
        }
    }
	
	public void initData(string str) {
		if(data != null) {
			data.Clear();
		}
		else {
			data = new Dictionary<int,JSONNode>();
		}
		
		JSONArray arr = SimpleJSON.JSONNode.Parse(str) as JSONArray;
		foreach(JSONNode n in arr) {
			// Add throws on a repeated Id, leaving the records added before it in place.
			data.Add(n["Id"].AsInt, n);
		}
	}
	
	/// <summary>
	/// Returns null both before initData runs and for ids not in the table.
	/// </summary>
	public SimpleJSON.JSONNode getData(int id) {
		if(data == null) 
			return null;
		if(!data.ContainsKey(id))
			return null;
		return data[id];
	}
}
