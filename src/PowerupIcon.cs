/*
 * Drives the visuals of one powerup slot. It fills the rarity stars from the linked inventory
 * entry or from a given rarity. MakeBlank hides the rarity panel, highlight and tick and clears
 * the level text. UpdateIcon loads the thumbnail into the RawImage asynchronously.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupIcon : MonoBehaviour
{
	public GameObject thisObject;
	public RawImage sprt;
	public PlayerInventory inventory;
	public long inventoryId;
	public Item.Type itemType;
	public Text levelLabel;
	public GameObject tickImage;
	public GameObject hightlightImage;
	public GameObject rarityPanel;
	public GameObject lockImage;
	public Image[] rarityStars;
	public Sprite rarityStarBronze;
	public Sprite rarityStarSilver;
	public Sprite rarityStarGold;

	void Awake()
	{
		thisObject = gameObject;
	}

	public void SetRarityStars()
	{
		for (int i = 0; i < rarityStars.Length; i++) {
			// Star i shows when rarity is at least i+1, so rarity 3 with five stars enables the
			// first three. Every shown star gets the same sprite for that rarity.
			if (inventory.rarity >= i + 1) {
				rarityStars[i].enabled = true;
				string raritySprite = Rarity.GetRaritySprite(inventory.rarity);
				// A null or unmatched sprite name leaves the star's previous sprite in place.
				if (raritySprite != null) {
					switch (raritySprite) {
					case "bronze_star":
						rarityStars[i].sprite = rarityStarBronze;
						break;
					case "silver_star":
						rarityStars[i].sprite = rarityStarSilver;
						break;
					case "gold_star":
						rarityStars[i].sprite = rarityStarGold;
						break;
					}
				}
			} else {
				rarityStars[i].enabled = false;
			}
		}
	}

	public void SetRarityStars(int rarity)
	{
		for (int i = 0; i < rarityStars.Length; i++) {
			if (rarity >= i + 1) {
				rarityStars[i].enabled = true;
				string raritySprite = Rarity.GetRaritySprite(rarity);
				if (raritySprite != null) {
					switch (raritySprite) {
					case "bronze_star":
						rarityStars[i].sprite = rarityStarBronze;
						break;
					case "silver_star":
						rarityStars[i].sprite = rarityStarSilver;
						break;
					case "gold_star":
						rarityStars[i].sprite = rarityStarGold;
						break;
					}
				}
			} else {
				rarityStars[i].enabled = false;
			}
		}
	}

	public void MakeBlank()
	{
		rarityPanel.SetActive(false);
		hightlightImage.SetActive(false);
		tickImage.SetActive(false);
		levelLabel.text = string.Empty;
	}

	public void UpdateIcon()
	{
		// This runs as a coroutine on this object, so inventory.item must be set, and the load
		// stops if the object is deactivated.
		StartCoroutine(Utils.SetTextureAssetBundle(inventory.item.iconNameThumb, sprt, inventory.item.textureType, true, false));
	}
}
