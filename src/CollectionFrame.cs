/*
 * Drives one cell of a collection view: it shows an item's frame and rarity stars and opens the
 * item's details when clicked. The sprites come from CollectionsController.current, chosen by the
 * sprite name Rarity.GetRaritySprite returns for the unlock's rarity. A null itemUnlock marks the
 * item as locked: the frame is blank, SetRarityStars hides the stars, and clicks are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CollectionFrame : MonoBehaviour, IPointerClickHandler {
    public Item item;
    public PlayerItemUnlock itemUnlock;
    public Text nameText;
    public Text numberText;
    public int rarity;
    public Image frameImage;
    public GameObject lockImage;
    public RawImage itemImage;
    public GameObject rarityStarsHolder;
    public Image[] rarityStars;
    
    /// <summary>
    /// Only the names bronze_star, silver_star and gold_star change the frame; any other name
    /// leaves the previous sprite in place.
    /// </summary>
    public void SetRarityFrame(){
        if(itemUnlock != null){
            rarityStarsHolder.SetActive(true);
            switch(Rarity.GetRaritySprite(itemUnlock.rarity)){
                case "bronze_star" :
                    frameImage.sprite = CollectionsController.current.rarityFrameBronze;
                    break;
                case "silver_star" : 
                    frameImage.sprite = CollectionsController.current.rarityFrameSilver;
                    break;
                case "gold_star" :
                    frameImage.sprite = CollectionsController.current.rarityFrameGold;
                    break;
            }
        } else {
            frameImage.sprite = CollectionsController.current.rarityFrameBlank;
        }
    }
    
    public void SetRarityStars(){
        if(itemUnlock != null){
            rarityStarsHolder.SetActive(true);
            // Stars up to the rarity value are shown, all with the same tier sprite; for example
            // rarity 3 with five stars enables indices 0 to 2 and disables 3 and 4, and a rarity
            // above the array length enables every star.
            for(int ii = 0; ii < rarityStars.Length; ii ++){
                if(itemUnlock.rarity >= ii+1){
                    rarityStars[ii].enabled = true;
                    switch(Rarity.GetRaritySprite(itemUnlock.rarity)){
                        case "bronze_star" :
                            rarityStars[ii].sprite = CollectionsController.current.rarityStarBronze;
                            break;
                        case "silver_star" : 
                            rarityStars[ii].sprite = CollectionsController.current.rarityStarSilver;
                            break;
                        case "gold_star" :
                            rarityStars[ii].sprite = CollectionsController.current.rarityStarGold;
                            break;
                    }
                } else {
                    rarityStars[ii].enabled = false;
                }
            }
        } else {
            rarityStarsHolder.SetActive(false);
        }
    }
	
    /// <summary>
    /// Locked frames play no sound and open nothing; the details view receives item, not
    /// itemUnlock.
    /// </summary>
    public void OnPointerClick (PointerEventData eventData) {
        if(itemUnlock != null){
            AudioManager.current.play_sfx("UI/sfx_ui_click");
            DetailsController.ShowItemDetails(item);
        }
    }
}
