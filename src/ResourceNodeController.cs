using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LocalizationPackage;
using SimpleJSON;
using UniRx;

/// <summary>
/// Resource nodes on the sortie map (scene explore_combined). One marker per configured node is
/// placed under CombinedExploreController.resourceNodesHolder. A node the player holds
/// (GameState.me.playerResourceNodes) can be collected once its collectionTime has passed, or must
/// be invaded (its invade stage fought) once its invadeTime has passed; the explore controller
/// starts either from the marker.
/// </summary>
public class ResourceNodeController : MonoBehaviour
{
	public static ResourceNodeController current;

	private List<ResourceNodeMarker>	markers;
	private ResourceNodeMarker			collectingMarker;
	private float						nextUpdateTime;

	void Awake()
	{
		current = this;
	}

	void Start()
	{
		PopulateResourceNodes();
	}

	/// <summary>
	/// The countdowns are refreshed once a second.
	/// </summary>
	void Update()
	{
		if (markers == null || Time.time < nextUpdateTime) return;

		nextUpdateTime = Time.time + 1f;
		foreach (ResourceNodeMarker marker in markers)
		{
			RefreshMarker(marker);
		}
	}

	private void PopulateResourceNodes()
	{
		if (markers != null) return;
		markers = new List<ResourceNodeMarker>();

		Hashtable configResourceNode = GameState.configs["ResourceNode"] as Hashtable;
		if (configResourceNode == null) return;

		foreach (DictionaryEntry entry in configResourceNode)
		{
			ResourceNode node = entry.Value as ResourceNode;

			GameObject markerHolder = (GameObject)Instantiate(Resources.Load("GUI/ExploreCombined/Resource Node Marker Button", typeof(GameObject)));
			markerHolder.transform.SetParent(CombinedExploreController.current.resourceNodesHolder.transform, false);
			markerHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(node.x, node.y);

			ResourceNodeMarker marker = markerHolder.GetComponent<ResourceNodeMarker>();
			if (marker == null)
			{
				Debug.LogWarning("Resource Node Marker not found");
				continue;
			}

			marker.markerType = CombinedExploreMarker.MarkerType.Resource;
			marker.id = node.id;
			marker.resourceNode = node;
			marker.nameText.text = node.translatedName();
			StartCoroutine(Utils.SetTextureAssetBundle("nodes/" + node.image, marker.icon, Utils.TextureType.Standard, true, true));

			markers.Add(marker);
			RefreshMarker(marker);
		}
	}

	/// <summary>
	/// A time that has passed, or is empty or unreadable, counts as reached.
	/// </summary>
	private bool IsTimeReached(string time)
	{
		string countdown = DateUtils.ConvertDateTimeToCountdownTime(time);
		return countdown == string.Empty || countdown == "00:00:00";
	}

	private void RefreshMarker(ResourceNodeMarker marker)
	{
		PlayerResourceNode playerNode = null;
		GameState.me.playerResourceNodes.TryGetValue(marker.resourceNode.id, out playerNode);

		marker.isUnlockedByPlayer = playerNode != null;
		marker.stage = null;
		if (playerNode != null && playerNode.invadeStageId != 0)
		{
			// Battle results update only the id, so the stage is looked up again here.
			playerNode.SetInvadeStage(playerNode.invadeStageId);
			marker.stage = playerNode.invadeStage;
		}

		marker.isReadyForInvasion = marker.stage != null && IsTimeReached(playerNode.invadeTime);
		marker.isReadyForCollection = marker.isUnlockedByPlayer && IsTimeReached(playerNode.collectionTime);
		marker.nodeButton.interactable = marker.isUnlockedByPlayer;

		if (marker.isUnlockedByPlayer && !marker.isReadyForInvasion && !marker.isReadyForCollection)
			marker.timerText.text = DateUtils.ConvertDateTimeToCountdownTime(playerNode.collectionTime);
		else
			marker.timerText.text = string.Empty;
	}

	/// <summary>
	/// Tutorial step 11: shows the map around the first resource node, explains the nodes and ends
	/// the tutorial (COMPLETED_TUTORIAL_ID).
	/// </summary>
	public void StartResourceNodeTutorial()
	{
		PopulateResourceNodes();

		if (markers.Count > 0)
		{
			Vector3 position = markers[0].transform.position;
			CombinedExploreController.current.CenterCameraOnPosition(position.x, position.y);
		}

		TutorialController.StartConversation("ResourceNodeTutorial");
		TutorialController.UpdateTutorialProgress(TutorialController.COMPLETED_TUTORIAL_ID);
	}

	/// <summary>
	/// Called when the flagship reaches a node that is ready for collection. The server answers
	/// with the amount collected and the node's new record:
	/// {"Qty":int,"ResourceNode":{"ResourceNodeId","Level","CollectionTime","InvadeStageId","InvadeTime"}}.
	/// </summary>
	public void StartCollect(ResourceNodeMarker marker)
	{
		collectingMarker = marker;

		MessageControllerNew.ShowMessage(Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("resourceNodeId", marker.resourceNode.id.ToString());

		BgServer.CreatePost("explore/resource_node/collect", form)
			.Subscribe(
				x => CollectResult(x),
				ex => BgServer.ErrorResponse(ex, "Error Collect Resource Node", true)
			);
	}

	/// <summary>
	/// The amount is added to the node's resource type (Constants.RESOURCE_TYPE).
	/// </summary>
	private void CollectResult(string res)
	{
		MessageControllerNew.Hide();

		JSONNode json = BgServer.HasError(res, true);
		if (json == null) return;

		int qty = json["Qty"].AsInt;
		string resourceName = string.Empty;
		switch ((Constants.RESOURCE_TYPE)collectingMarker.resourceNode.resourceType)
		{
			case Constants.RESOURCE_TYPE.CREDITS:
				GameState.me.credits += qty;
				ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
				resourceName = Language.Get("Credits", "General");
				break;
			case Constants.RESOURCE_TYPE.MINERAL:
				GameState.me.mineral += qty;
				ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
				resourceName = Language.Get("Mineral", "General");
				break;
			case Constants.RESOURCE_TYPE.GAS:
				GameState.me.gas += qty;
				ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
				resourceName = Language.Get("Gas", "General");
				break;
			case Constants.RESOURCE_TYPE.UNOBTAINIUM:
				GameState.me.unobtanium += qty;
				ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
				resourceName = Language.Get("UNOBTAINIUM", "General");
				break;
			case Constants.RESOURCE_TYPE.EXPLORE_FUEL:
				GameState.me.AddExploreEnergy(qty);
				CombinedExploreController.current.UpdateFuelPanels();
				break;
			case Constants.RESOURCE_TYPE.PVP_FUEL:
				GameState.me.AddPVPEnergy(qty);
				CombinedExploreController.current.UpdateFuelPanels();
				break;
		}

		if (json["ResourceNode"] != null)
		{
			PlayerResourceNode playerNode;
			if (GameState.me.playerResourceNodes.TryGetValue(collectingMarker.resourceNode.id, out playerNode))
				playerNode.init(json["ResourceNode"]);
		}
		RefreshMarker(collectingMarker);

		MessageControllerNew.ShowMessage("+" + string.Format("{0:n0}", qty) + " " + resourceName, MessageControllerNew.Type.AutoClose);
	}
}
