/*
 * Handles buying extra storage slots with unobtainium. ExpandSlotSubmit checks the slot cap and
 * the balance on the client, then posts an upgrade request to the server. ExpandSlotSaveResult
 * applies the reply to GameState, deducts the cost locally, refreshes the currency display and
 * reopens the storage panel. The requested storage type is kept in a field between the two calls,
 * and other code reaches the instance through current.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UtilityShopController : MonoBehaviour
{
    public static UtilityShopController current;

    /// <summary>
    /// Caps are compared against inventoryMax: a max of 200 blocks expansion, while 195 still
    /// allows it.
    /// </summary>
    int MAX_CREW_STORAGE_SLOTS = 200;
    int MAX_PARTS_STORAGE_SLOTS = 200;

    int EXPAND_CREW_STORAGE_SLOT_UNOBTAINIUM_COST = 50;
    int EXPAND_PARTS_STORAGE_SLOTS_UNOBTAINIUM_COST = 50;

    void Awake()
    {
        // Whichever instance wakes last becomes current.
        current = this;
    }

    UtilityShopPackage selectedPackage;
    public void ExpandSlotSubmit(StorageController.StorageType type)
    {
        print("Expand: " + (int)type);

        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
		string path = "";

        switch (type)
        {
            case StorageController.StorageType.Crew:
                if (GameState.me.crewsInventoryMax >= MAX_CREW_STORAGE_SLOTS)
                {
                    MessageControllerNew.ShowMessage("You have reached the storage slot limit.", MessageControllerNew.Type.Close);
                    return;
                }
                else if(GameState.me.unobtanium < EXPAND_CREW_STORAGE_SLOT_UNOBTAINIUM_COST)
                {
                    MessageControllerNew.ShowMessage("You have insufficient unobtainium.", MessageControllerNew.Type.Close);
                    return;
                }
				path = "crews";
                break;

            case StorageController.StorageType.Parts:
                if (GameState.me.partsInventoryMax >= MAX_PARTS_STORAGE_SLOTS)
                {
                    MessageControllerNew.ShowMessage("You have reached the storage slot limit.", MessageControllerNew.Type.Close);
                    return;
                }
                else if (GameState.me.unobtanium < EXPAND_PARTS_STORAGE_SLOTS_UNOBTAINIUM_COST)
                {
                    MessageControllerNew.ShowMessage("You have insufficient unobtainium.", MessageControllerNew.Type.Close);
                    return;
                }
				path = "parts";
                break;
			default:
				MessageControllerNew.ShowMessage("Error: Invalid type", MessageControllerNew.Type.Close);
				return;
        }

        MessageControllerNew.ShowMessage(LocalizationPackage.Language .Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
        // Set before the request is sent, because ExpandSlotSaveResult reads it to know which
        // storage grew; another submit before the reply arrives replaces it.
        expandSlotType = type;
        // Only a failed request goes to BgServer.ErrorResponse; a reply without NewLevel still
        // reaches ExpandSlotSaveResult.
        BgServer.CreatePost("player/inventory/" + path + "/upgrade", form)
            .Subscribe(x => ExpandSlotSaveResult(x), ex => BgServer.ErrorResponse(ex, string.Empty));
    }

    StorageController.StorageType expandSlotType;
    void ExpandSlotSaveResult(string result)
    {
        JSONObject r = new JSONObject(result);
        
        // The presence of NewLevel is the only test for success; otherwise the raw reply is shown.
        if (r.GetField("NewLevel") != null)
        {
            MessageControllerNew.ShowMessage("Slots expanded by 5.", MessageControllerNew.Type.Close);

            int unobtaniumCost = 0;
            switch (expandSlotType)
            {
                case StorageController.StorageType.Crew:
                    GameState.me.crewsInventoryLevel++;
                    unobtaniumCost = EXPAND_CREW_STORAGE_SLOT_UNOBTAINIUM_COST;

                    // The server's NewLevel overwrites the increment made just above, so the
                    // stored level matches the reply.
                    GameState.me.crewsInventoryLevel = int.Parse(r.GetField("NewLevel").ToString());
                    break;
                case StorageController.StorageType.Parts:
                    GameState.me.partsInventoryLevel++;
                    unobtaniumCost = EXPAND_PARTS_STORAGE_SLOTS_UNOBTAINIUM_COST;

                    GameState.me.partsInventoryLevel = int.Parse(r.GetField("NewLevel").ToString());
                    break;
                default:
                    MessageControllerNew.ShowMessage("Error: Invalid type", MessageControllerNew.Type.Close);
                    return;
            }

            // The cost is deducted locally, using the same constants the submit check used, and is
            // not read from the reply.
            GameState.me.unobtanium -= unobtaniumCost;
            ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);

            StorageController.current.OpenStoragePanel(expandSlotType);
        }
        else
        {
            MessageControllerNew.ShowMessage("Error expanding slots. Error Code: " + r, MessageControllerNew.Type.Close);
        }
    }
}
