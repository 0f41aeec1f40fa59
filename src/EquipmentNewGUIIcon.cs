/*
 * Drives one item icon on the equipment or storage screen, showing the item thumbnail, level,
 * rarity stars and tick or highlight overlays, and routing clicks. A click is refused for
 * crew-limited copies. When the icon is not equippable and a storage controller exists, the click
 * selects the item for sale. Otherwise it toggles equip or unequip of the linked EquipmentItem
 * through the equipment controller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipmentNewGUIIcon :  MonoBehaviour, IPointerClickHandler{

	public GameObject thisObject;

	public bool isEquippable = true;

	public RawImage sprt;

	public bool isEquipped;
    public bool crewLimited;

    public EquipmentItem equipmentItem;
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
	}// End of Awake()


	public void ShowItemDetailsButtonLongPress()
	{
		// The storage controller's RemoveItem is passed as the sell callback only in storage mode,
		// when the icon is not equippable; otherwise the details view gets a null callback.
		DetailsController.ShowInventoryDetails(this.inventoryId, !isEquippable && StorageController.current != null ? StorageController.current.RemoveItem : (SellCallBack)null);
	}

	public void OnPointerClick(PointerEventData eventData)
	{

        // This is checked first, so a crew-limited icon only shows the message and skips storage
        // and equip handling.
        if (crewLimited)
        {

            MessageControllerNew.ShowMessage(
                "You cannot assign a copy of the same crew to the same ship.",
                MessageControllerNew.Type.Close,
                null,
                null
            );

            return;
        }

        if(!isEquippable && StorageController.current != null)
        {

            AudioManager.current.play_sfx("UI/sfx_ui_select_item");

            StorageController.current.SelectItemForSelling(equipmentItem);

            return;
        }

		if(EquipmentController.current == null)
        {
			return;
        }

        // With no linked EquipmentItem the click does nothing; this icon's isEquipped flag picks
        // unequip over equip.
        if(equipmentItem != null)
        {
            if(isEquipped)
            {
                EquipmentController.current.UnequipItem(equipmentItem);
            }
            else
            {
                EquipmentController.current.EquipItem(equipmentItem);
            }
        }
	}

    // Sets Rarity Stars

    public void SetRarityStars()
	{

        if(equipmentItem == null)
        {
            return;
        }

        // Enables the first stars up to the rarity and hides the rest, with all shown stars
        // sharing one sprite chosen from the rarity: with rarity 3 and five stars, stars 0 to 2
        // show and 3 to 4 hide, and rarity 0 hides all. A sprite name matching none of the cases
        // leaves the star's previous sprite.
        for (int i = 0; i < rarityStars.Length; i++)
        {
            if (equipmentItem.inventory.rarity >= i + 1)
            {
                rarityStars[i].enabled = true;						

                string raritySprite = Rarity.GetRaritySprite(equipmentItem.inventory.rarity);

                if(raritySprite != null)
                {
                    switch(raritySprite)
                    {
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
            }
            else
            {
                rarityStars[i].enabled = false;

            }
        }

    }//End of SetRarityStars


    /// <summary>
    /// Works like the overload above but takes the rarity directly, so it needs no linked
    /// EquipmentItem.
    /// </summary>
    public void SetRarityStars(int rarity)
    {

        for (int i = 0; i < rarityStars.Length; i++)
        {
            if (rarity >= i + 1)
            {
                rarityStars[i].enabled = true;

                string raritySprite = Rarity.GetRaritySprite(rarity);

                if (raritySprite != null)
                {
                    switch (raritySprite)
                    {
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
            }
            else
            {
                rarityStars[i].enabled = false;

            }
        }
    }//End of SetRarityStars

    // Makes the Icon blank

    public void MakeBlank()
	{
		// Hides the overlays and clears the level text, but leaves the thumbnail and the stars as
		// they are.
		rarityPanel.SetActive(false);
        hightlightImage.SetActive(false);
        tickImage.SetActive(false);
        levelLabel.text = string.Empty;

    }//End of MakeBlank

	//Update the Icon (if equipped)

	public void UpdateIcon()
	{
        // Loads the item's thumbnail into sprt through a coroutine; inventory and its item must be
        // set, and the GameObject must be active for StartCoroutine to run.
        StartCoroutine(
            Utils.SetTextureAssetBundle(inventory.item.iconNameThumb, sprt, inventory.item.textureType, true, false)
        );
    }//End of UpdateIcon

}
