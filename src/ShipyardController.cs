using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Hangar shipyard panel: every ship for sale, by id, with an icon each (when the icon prefab
/// carries ShipyardShipIcon); clicking an icon selects that ship and shows its name and price.
/// </summary>
public class ShipyardController : MonoBehaviour {
	public static ShipyardController current;
	public GameObject mainPanel;
	public GameObject shipIconPrefab;
	public GameObject shipsIconContainer;
	public Text shipNameText;
	public Text shipPriceText;
	public List<ShipyardShip> ships = new List<ShipyardShip>();
	public int selectedIndex = -1;

	public bool isActive {
		get { return mainPanel != null && mainPanel.activeInHierarchy; }
	}

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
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
		mainPanel.transform.SetAsLastSibling();
		if (ships.Count > 0)
		{
			SelectShipByIndex(0);
		}
	}

	private void PopulateShips()
	{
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
		forSale.Sort((a, b) => a.id.CompareTo(b.id));

		foreach (Ship s in forSale)
		{
			ShipyardShip ship = new ShipyardShip();
			ship.ship = s;
			ship.shipId = s.id;
			ship.shipListIndex = ships.Count;
			foreach (KeyValuePair<long, PlayerShip> owned in GameState.me.ships)
			{
				if (owned.Value.shipId == s.id) { ship.owned = true; break; }
			}

			GameObject ui = Instantiate(shipIconPrefab) as GameObject;
			ui.SetActive(true);
			ui.transform.SetParent(shipsIconContainer.transform, false);
			ship.shipIconObject = ui;
			ship.shipIcon = ui.GetComponent<ShipyardShipIcon>();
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
}
