/*
 * Represents one ship icon, used both for a ship in the pool and for a formation slot, holding its
 * PlayerShip, equip state, grid position and the links between a slot and the ship in it. Awake
 * caches the Image and CanvasGroup that Refresh and RefreshEnemy use, so those must run after
 * Awake. Refresh draws an own ship with its level, class icon, sprite and a no-weapons marker.
 * RefreshEnemy hides an empty slot through alpha, and ShowCrew toggles the crew display together
 * with the highlight frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleetManageShipIcon : MonoBehaviour {
	public Image shipClassIcon;
	public RawImage shipSpriteImage;

	public long id;
	public PlayerShip ship;
	public bool isEquipped = false;
	public bool hasWeapons = false;

	public Text levelValue;
	public GameObject noWeaponsImage;
	public GameObject highlightedFrame = null;

	public int row = 0;
	public int col = 0;
	/// <summary>
	/// The drop handler reads shiplink as the ship occupying a slot and formationSlotHolderlink as
	/// the slot a dragged equipped ship came from.
	/// </summary>
	public FleetManageShipIcon formationSlotHolderlink = null;
	public FleetManageShipIcon shiplink = null;

	private Image _panel;
	public CanvasGroup _canvasGroup;

	private void Awake ()
	{
		_panel = GetComponent<Image> ();
		_canvasGroup = GetComponent<CanvasGroup> ();
	}

	public void RefreshEnemy() {
		if (ship == null) {
			_canvasGroup.alpha = 0;
		}
		else {
			noWeaponsImage.SetActive (false);
			_canvasGroup.alpha = 1;
			
			if(levelValue) {
				levelValue.text = ship.level.ToString();
			}
			
			if(shipClassIcon) {
				if(ship.shipclass == null) {
					shipClassIcon.gameObject.SetActive(false);
				}
				else {
					shipClassIcon.gameObject.SetActive(true);
					
					// Class ids are 1-based, so id 3 uses index 2; an id above the library length
					// falls back to index 0.
					if(ship.shipclass.id > CombinedExploreController.current.markerShipsClassIconsLibrary.Length) {
						Utils.DebugLogWarning("Invalid Class Icon: " + ship.shipclass.id + ". Setting to default...");
						shipClassIcon.sprite = CombinedExploreController.current.markerShipsClassIconsLibrary[0];
					}
					else {
						shipClassIcon.sprite = CombinedExploreController.current.markerShipsClassIconsLibrary[ship.shipclass.id-1];
					}
				}			
			}
			
			if (ship.Icon != string.Empty && shipSpriteImage) {
				// The texture loads in a coroutine, so the image updates after this method
				// returns.
				StartCoroutine(Utils.SetTextureAssetBundle( ship.Icon , shipSpriteImage, Utils.TextureType.Ship, true, false));
			}
		}
	}

	public void ShowCrew() {
		if(highlightedFrame.activeInHierarchy) {
			CombinedExploreFleetManagement.current.HideCrew();
			highlightedFrame.SetActive(false);
		}
		else {
			CombinedExploreFleetManagement.current.ShowCrew(ship);
			highlightedFrame.SetActive(true);
		}
	}

	public void Refresh ()
	{
		if (ship == null) {
			if (levelValue) {
				levelValue.text = string.Empty;
			}
			
			if(shipClassIcon) {
				shipClassIcon.enabled = false;
			}
			
			if (shipSpriteImage) {
				shipSpriteImage.enabled = false;	
			}
			
			if(noWeaponsImage) {
				noWeaponsImage.SetActive(false);
			}
		}
		else {
			_panel.enabled = true;
			
			if (levelValue) {
				levelValue.enabled = true;
				levelValue.text = ship.level.ToString();
			}
			
			if (shipClassIcon) {
				shipClassIcon.enabled = true;
				
				if (ship.shipclass != null) {
					int spriteIndex = ship.shipclass.id-1;
					
					// Unlike RefreshEnemy, an id beyond the library keeps the previous sprite
					// instead of falling back to index 0.
					if(spriteIndex < CombinedExploreController.current.markerShipsClassIconsLibrary.Length) {
						shipClassIcon.sprite = CombinedExploreController.current.markerShipsClassIconsLibrary[spriteIndex];
					}
				}
			}
			
			if (ship.Icon != string.Empty && shipSpriteImage) {
				shipSpriteImage.enabled = true;
				StartCoroutine(Utils.SetTextureAssetBundle( ship.Icon , shipSpriteImage, Utils.TextureType.Ship, true, false));
			}
			
			// hasWeapons must be set before calling Refresh; the marker shows only when it is
			// false.
			if(hasWeapons) {
				noWeaponsImage.SetActive(false);
			}
			else {
				noWeaponsImage.SetActive(true);
			}
		}
	}

}
