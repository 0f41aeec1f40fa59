/*
 * Inspector-wired UI panel for one loot item: its image, name, description, level, stat and
 * special rows, and rarity icons. A pointer press anywhere on it asks the active Combat2 to show
 * the end-of-combat summary, and does nothing when none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootPanelUnityUI : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler {

    // Loot Image
    public GameObject lootImgPositionDefault;
    public GameObject lootImgPositionCentered;
    public RawImage lootImgSpriteRaw;
    public Image lootImgSprite;
    public Image lootImgBorder;
    public Text lootName;
    public Text lootDesc;
    public Text lootLevel;
    public Text lootUnique;
    public Text lootLevelLabel;
    public Text lootUniqueHeader;
    public GameObject UniqueHeaderPanel;
    public Text lootSpecialHeader;
    public GameObject SpecialHeaderPanel;

    // Loot Stats
    public GameObject[] statsPanels;
    public Text[] statsName;
    public Text[] statsValue;

    // Loot Special
    public GameObject[] specialPanels;
    public Text[] specialName;
    public Text[] specialValue;

    // Loot Rarity
    public GameObject rarityContainer;
    public Image[] rarities;

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data) {
        if (Combat2.current != null) {
            Combat2.current.DisplayEndSummary();
        }
    }


}
