/*
 * Lists every ship marked for sale in the config, sorted by id, with one icon each. Ownership is
 * worked out by matching each player ship's config ship against the list entry. selectedIndex is
 * the state shared by the whole flow. Show fills the list and selects the first ship. An unlock
 * click checks the selected ship, then asks for confirmation. UnlockShip posts the purchase, and
 * UnlockShipResult applies the reply to that same index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;

/// <summary>
/// Hangar shipyard panel: every ship for sale, by id, with an icon each (when the icon prefab
/// carries ShipyardShipIcon); clicking an icon selects that ship and shows its name and price;
/// the unlock button buys the selected ship (player/ship/unlock3) and hands it to the hangar.
/// </summary>
public class ShipyardController : MonoBehaviour {
	public static ShipyardController current;
	public GameObject mainPanel;
	public GameObject shipIconPrefab;
	public GameObject shipsIconContainer;
	public Text shipNameText;
	public Text shipPriceText;
	public List<ShipyardShip> ships = new List<ShipyardShip>();
	/// <summary>
	/// -1 means no ship is selected; PopulateShips resets it, and both SelectShipByIndex and
	/// UnlockShipButtonClick check it before indexing ships.
	/// </summary>
	public int selectedIndex = -1;

	public bool isActive {
		get { return mainPanel != null && mainPanel.activeInHierarchy; }
	}

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
		// The template stays hidden, so its clones start inactive too and are switched on one by
		// one in PopulateShips.
		shipIconPrefab.SetActive(false);
	}

	public void ShowButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Show();
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}

	public void Show()
	{
		PopulateShips();
		mainPanel.SetActive(true);
		// Moves the panel to the end of its parent so it draws above its siblings.
		mainPanel.transform.SetAsLastSibling();
		if (ships.Count > 0)
		{
			SelectShipByIndex(0);
		}
	}

	private void PopulateShips()
	{
		// Old icons and entries are cleared first, so opening the panel again does not add
		// duplicates.
		Utils.DestroyChildren(shipsIconContainer);
		ships.Clear();
		selectedIndex = -1;

		Hashtable configShips = GameState.configs["Ship"] as Hashtable;
		if (configShips == null) return;
		List<Ship> forSale = new List<Ship>();
		foreach (DictionaryEntry entry in configShips)
		{
			Ship s = entry.Value as Ship;
			if (s != null && s.forSale) forSale.Add(s);
		}
		// Hashtable order is not defined, so sorting keeps the list stable and each icon's index
		// equal to its position; ids 7, 3, 5 give indices 0, 1, 2 for ships 3, 5, 7.
		forSale.Sort((a, b) => a.id.CompareTo(b.id));

		foreach (Ship s in forSale)
		{
			ShipyardShip ship = new ShipyardShip();
			ship.ship = s;
			ship.shipId = s.id;
			ship.shipListIndex = ships.Count;
			foreach (KeyValuePair<long, PlayerShip> owned in GameState.me.ships)
			{
				// Compares object references, so a player ship counts only if it points at this
				// same config Ship.
				if (owned.Value.ship == s) { ship.owned = true; break; }
			}

			GameObject ui = Instantiate(shipIconPrefab) as GameObject;
			ui.SetActive(true);
			ui.transform.SetParent(shipsIconContainer.transform, false);
			ship.shipIconObject = ui;
			ship.shipIcon = ui.GetComponent<ShipyardShipIcon>();
			// An icon without ShipyardShipIcon still sits in the list but gets no index, tick or
			// picture, and selection skips its highlight.
			if (ship.shipIcon != null)
			{
				ship.shipIcon.shipIndex = ship.shipListIndex;
				ship.shipIcon.tickImage.enabled = ship.owned;
				StartCoroutine(Utils.SetTextureAssetBundle(ship.Icon, ship.shipIcon.shipRawImage, Utils.TextureType.Ship, true));
			}
			ships.Add(ship);
		}
	}

	/// <summary>
	/// index is the ship's place in the list, as its icon's shipIndex.
	/// </summary>
	public void SelectShipByIndex(int index)
	{
		// An out-of-range index leaves the current selection and texts unchanged.
		if (index < 0 || index >= ships.Count) return;
		selectedIndex = index;
		ShipyardShip selected = ships[index];
		for (int i = 0; i < ships.Count; i++)
		{
			if (ships[i].shipIcon != null)
			{
				ships[i].shipIcon.highlightImage.enabled = (i == index);
			}
		}
		shipNameText.text = selected.ship.translatedName();
		shipPriceText.text = selected.owned ? LocalizationPackage.Language.Get("OWNED", "General", "Owned") : string.Format("{0:n0}", selected.ship.credits);
	}

	public void UnlockShipButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		// The -1 test short-circuits before ships is indexed, so no click with nothing selected
		// reaches CanUnlockShip.
		if (selectedIndex < 0 || ships[selectedIndex].owned || !CanUnlockShip(ships[selectedIndex].ship)) return;
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CONFIRM_PURCHASE", "General"), MessageControllerNew.Type.Confirm, (MessageControllerInstance.CallBack)UnlockShip);
	}

	/// <summary>
	/// The checks of EquipmentController.CanUnlockShip (private there, and for owned ships only): a
	/// locked ship only for players who bought its premium unlock price, an open one only without a
	/// premium unlock price and with enough of each currency; the first shortfall is shown.
	/// </summary>
	private bool CanUnlockShip(Ship s)
	{
		// A locked ship passes only with a positive premium unlock price that the player's
		// purchased total covers; an open ship passes only with none. For example, a locked ship
		// priced 500 with 300 purchased shows code 10.
		if (s.isLocked ? !(s.unlockUnobtainium > 0 && GameState.me.currencyPremiumPurchased >= s.unlockUnobtainium) : s.unlockUnobtainium > 0)
		{
			MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(" + (s.isLocked ? 10 : 11) + "). Please contact support.", MessageControllerNew.Type.Close);
			return false;
		}
		if (s.isLocked) return true;
		// Takes the first currency that falls short, in the order credits, mineral, gas,
		// unobtainium. With enough credits but too little mineral and gas, the message names
		// Mineral.
		string missing = GameState.me.credits < s.credits ? "Credits" : GameState.me.mineral < s.mineral ? "Mineral" : GameState.me.gas < s.gas ? "Gas" : GameState.me.unobtanium < s.unobtainium ? "UNOBTAINIUM" : null;
		if (missing == null) return true;
		string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get(missing, "General")) + ".";
		if (missing == "Credits")
		{
			msg += "\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".\n" + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";
			// Only a credit shortfall offers the buy-more dialog and records the attempt in the
			// shop flag.
			MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Normal, ShopPopupController.ShowBuyMoreCredits);
			ShopPopupController.didPlayerAttemptPurchaseWithInsufficientCredits = true;
		}
		else
		{
			MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
		}
		return false;
	}

	private void UnlockShip()
	{
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("shipId", ships[selectedIndex].ship.id.ToString());
		BgServer.CreatePost("player/ship/unlock3", form).Subscribe(x => UnlockShipResult(x), ex => BgServer.ErrorResponse(ex, "Error Unlock Ship"));
	}

	/// <summary>
	/// As TutorialController.TutorialUnlockShip2Result: the reply's id is the new PlayerShip, its
	/// prices are paid, the reply's items join the inventory; then the hangar lists the ship.
	/// </summary>
	private void UnlockShipResult(string result)
	{
		MessageControllerNew.Hide();
		JSONNode reply = JSONNode.Parse(result);
		// A reply with an error field or no id stops here with nothing changed locally.
		if (reply["error"] != null || reply["id"] == null)
		{
			MessageControllerNew.ShowMessage("Error: " + (reply["msg"] != null ? reply["msg"].Value : result), MessageControllerNew.Type.Close);
			return;
		}
		ShipyardShip bought = ships[selectedIndex];
		PlayerShip playerShip = new PlayerShip();
		playerShip.id = reply["id"].AsLong;
		playerShip.level = 1;
		playerShip.status = 1;
		playerShip.ship = bought.ship;
		playerShip.shipclass = bought.ship.shipClass;
		// The new ship is keyed by the id the server returned.
		GameState.me.ships[playerShip.id] = playerShip;
		GameState.me.credits -= bought.ship.credits;
		GameState.me.mineral -= bought.ship.mineral;
		GameState.me.gas -= bought.ship.gas;
		GameState.me.unobtanium -= bought.ship.unobtainium;
		ResourcesPanel.current.UpdateAllDisplay();
		// The null test in the loop condition allows a reply without items.
		for (int i = 0; reply["items"] != null && i < reply["items"].Count; i++)
		{
			PlayerInventory item = new PlayerInventory();
			item.initInventory(reply["items"][i]);
			GameState.me.inventory[item.id] = item;
		}
		bought.owned = true;
		if (bought.shipIcon != null) bought.shipIcon.tickImage.enabled = true;
		// Selecting the ship again turns the price text into the Owned label.
		SelectShipByIndex(selectedIndex);
		EquipmentController.current.UnlockShip(playerShip);
		// During the hangar unlock tutorial step, the equipment controller also checks its
		// first-ship condition.
		if (GameState.me.tutorial == TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_1) EquipmentController.current.CheckIfShip1IsAlreadyUnlocked();
	}
}
