/*
 * Runs the game's scripted tutorial. Progress is kept as one integer in GameState.me.tutorial, and
 * every change is posted to the server. The class also launches combat scenarios built from fixed
 * JSON, starts dialogue conversations and grants tutorial rewards through achievement posts.
 * Progress numbers match TutorialSet ordinals, so callers either step forward by one or jump to a
 * chosen set. Server calls return BgServer.CreatePost observables, and the result handlers update
 * GameState and ResourcesPanel only when the response carries an "Id". The ship-2 chain runs
 * GetResourceForShip2Unlock, then its result handler, TutorialUnlockShip2 and
 * TutorialUnlockShip2Result, and loads fleet_manage whenever a response arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Every member is static, so the class holds no instance state and is used only through the type
/// name.
/// </summary>
public class TutorialController
{

    /// <summary>
    /// The members have implicit ordinals from Null = 0 to ResourceNodeTutorial = 11, and these
    /// ordinals are the progress numbers sent to the server. For example, EquipTutorial is 4.
    /// Inserting or reordering a member shifts every stored progress value and every constant cast
    /// from this enum.
    /// </summary>
    public enum TutorialSet
    {
        Null,
        CombatIntro,
        StoryCutscene1,
        AwaitingPlayerToUnlockShip1,

        EquipTutorial,

        StarmapTutorial,

        CombatTutorial2,
        UpgradeTutorial,

        GetUnobtainiumForGatchaTutorial,
        GachaTutorial1,
        GachaTutorial2,
        ResourceNodeTutorial,
    }

    /// <summary>
    /// This is a literal 12, one past ResourceNodeTutorial (11), and it is not derived from the
    /// enum. Adding a TutorialSet member does not move it.
    /// </summary>
    public static int            COMPLETED_TUTORIAL_ID = 12;
    // Hangar steps: unlock ship 1 (3), equip after ship 2 (4), power-up after the second battle (7).
    public static int            TUTORIAL_HANGAR_UNLOCK_SHIP_1 = (int)TutorialSet.AwaitingPlayerToUnlockShip1;
    /// <summary>
    /// This resolves to 4, the EquipTutorial ordinal.
    /// </summary>
    public static int            TUTORIAL_HANGAR_UNLOCK_SHIP_2 = (int)TutorialSet.EquipTutorial;
    /// <summary>
    /// This resolves to 7, the UpgradeTutorial ordinal. That differs from COMPLETED_TUTORIAL_ID
    /// (12), so a check against one constant passes at a different point in progress than a check
    /// against the other.
    /// </summary>
    public static int            TUTORIAL_COMPLETED = (int)TutorialSet.UpgradeTutorial;
    public static int            UNLOCK_SHIP1_ID = 1;
    public static int            UNLOCK_SHIP1_CREDIT = 1000;
    /// <summary>
    /// TutorialUnlockShip2 checks owned ships against this id and also uses it to pick the Ship
    /// config.
    /// </summary>
    public static int            UNLOCK_SHIP2_ID = 2;
    /// <summary>
    /// GetResourceForShip2UnlockResult adds this to the local credits when achievement 8 returns an
    /// "Id".
    /// </summary>
    public static int            UNLOCK_SHIP2_CREDIT = 1000;
    /// <summary>
    /// GetUnobtainiumForGatchaTutorialResult adds this to the local unobtanium when achievement 4
    /// returns an "Id".
    /// </summary>
    public static int            GACHA_TUTORIAL_UNOBTAINIUM_AMOUNT = 300;

    /// <summary>
    /// The new value is written synchronously inside UpdateTutorialProgress, so back-to-back calls
    /// each advance by one. For example, progress 3 becomes 4, which is EquipTutorial.
    /// </summary>
    public static void           IncrementTutorialProgress()
    {
        UpdateTutorialProgress(GameState.me.tutorial + 1);
    }

    public static void           UpdateTutorialProgress(int newProgress)
    {
        // The local value is set before the request is sent. If the post fails, the error handler
        // runs, but the local progress keeps the new number.
        GameState.me.tutorial = newProgress;

        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        // The server receives the progress as a decimal string along with the session token.
        form.AddField("tutorial", newProgress.ToString());

        Utils.DebugLog("Update tutorial progress : " + newProgress);
        
        // The success callback goes to UpdateTutorialResult, which has an empty body, so the
        // response is never read back into GameState.
        BgServer.CreatePost("player/tutorial", form)
            .Subscribe(
                x => UpdateTutorialResult(x),
                ex => BgServer.ErrorResponse(ex, "Error Updating Tutorial Progress", true)
            );
    }

    private static void          UpdateTutorialResult(string result)
    {
    }

    /// <summary>
    /// The reset goes to 1, which is CombatIntro, not 0 (Null). The notice is shown before the post
    /// is sent.
    /// </summary>
    public static void           ResetTutorial()
    {
        Utils.DebugLog("Reset Tutorial");
        MessageControllerNew.ShowMessage("Tutorial progress reset");
        UpdateTutorialProgress(1);
    }

    /// <summary>
    /// The fixed JSON holds one player ship at row 1, col 1 under "Team" and one ship under
    /// "Enemy". It is parsed and handed to CombatState, and the flag is set before the scene loads.
    /// </summary>
    public static void           StartCombatTutorial()
    {
        string combatJSONString = "{\"Key\":\"explore:0\",\"PlayerId\":0,\"EnemyId\":100000,\"Data\":\"19\",\"StartTime\":0,\"Team\":[{\"PlayerShipId\":0,\"ShipId\":6,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":9,\"ItemType\":4,\"ItemRarity\":3,\"ItemOrder\":1,\"Xp\":0,\"Level\":9,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":705,\"ItemType\":5,\"ItemRarity\":3,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":0,\"SkillId\":188,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":5,\"ItemOrder\":1,\"Xp\":0,\"Level\":35,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":2,\"ItemType\":1,\"ItemRarity\":5,\"ItemOrder\":2,\"Xp\":0,\"Level\":35,\"Status\":2}]}],\"Enemy\":[{\"PlayerShipId\":0,\"ShipId\":62,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":1017,\"UserId\":100000,\"ShipId\":150,\"ItemId\":14,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1052,\"UserId\":100000,\"ShipId\":150,\"ItemId\":9,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":4,\"Status\":2}]}],\"RegenStarted\":0}";

        var combatJSONNode = JSON.Parse (combatJSONString);

        // Combat state is initialised before the scene loader is called, so the combat2 scene
        // starts with data already in place.
        CombatState.InitCombat(combatJSONNode);
        CombatState.isCombatTutorial = true;
        SceneLoaderController.CallSceneLoader("combat2", string.Empty, true);
    }

    /// <summary>
    /// The player side has three ships at rows 0, 1 and 2 of column 1, and the enemy side has three
    /// ships. This method sets isCombatTutorial2 rather than isCombatTutorial.
    /// </summary>
    public static void            StartCombatTutorial2(string formationJSONData)
    {
        // combat data : contain all infomation of combat
        string combatStringData = "{\"Key\":\"explore:0\",\"PlayerId\":0,\"EnemyId\":100000,\"Data\":\"19\",\"StartTime\":0,\"Team\":[{\"PlayerShipId\":0,\"ShipId\":6,\"SkinId\":0,\"Row\":0,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":689,\"ItemType\":5,\"ItemRarity\":3,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":0,\"SkillId\":165,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":2,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":2,\"Xp\":0,\"Level\":1,\"Status\":2}]},{\"PlayerShipId\":0,\"ShipId\":1,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":705,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":0,\"SkillId\":188,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":3,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":2}]},{\"PlayerShipId\":0,\"ShipId\":2,\"SkinId\":0,\"Row\":2,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":676,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":0,\"SkillId\":134,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2}]}],\"Enemy\":[{\"PlayerShipId\":20,\"ShipId\":20,\"SkinId\":0,\"Row\":0,\"Col\":0,\"Level\":1,\"Parts\":[{\"Id\":1017,\"UserId\":100000,\"ShipId\":150,\"ItemId\":660,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2}]},{\"PlayerShipId\":20,\"ShipId\":20,\"SkinId\":0,\"Row\":0,\"Col\":2,\"Level\":1,\"Parts\":[{\"Id\":1017,\"UserId\":100000,\"ShipId\":150,\"ItemId\":660,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2}]},{\"PlayerShipId\":62,\"ShipId\":62,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":1017,\"UserId\":100000,\"ShipId\":150,\"ItemId\":660,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1026,\"UserId\":100000,\"ShipId\":150,\"ItemId\":158,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2}]}],\"RegenStarted\":0}";

        // data is a JSON node
        var combatJSONNode = JSON.Parse (combatStringData);

        CombatState.InitCombat(combatJSONNode);
        CombatState.isCombatTutorial2 = true;
        // This loads the same combat2 scene as StartCombatTutorial. Only the flag set just above
        // tells the two scenarios apart.
        SceneLoaderController.CallSceneLoader("combat2", string.Empty, true);
    }

    /// <summary>
    /// Any active conversation is stopped first, and then the conversation named by title is
    /// started. displayDialogueWhenVisible also starts its conversation through this method.
    /// </summary>
    public static void              StartConversation(string title)
    {
        PixelCrushers.DialogueSystem.DialogueManager.StopConversation ();
        PixelCrushers.DialogueSystem.DialogueManager.StartConversation (title);
    }

    public static void              displayDialogueWhenVisible(Button uiElement, string dialogueID)
    {

        // A null button returns without attaching anything, so no conversation is started.
        if (uiElement == null)
            return;

        // FixedUpdateAsObservable on the new ObservableVisibleTrigger component makes UniRx add an
        // ObservableFixedUpdateTrigger to the same GameObject. The callback below is therefore
        // driven by fixed-update ticks of the button's GameObject.
        uiElement.gameObject.AddComponent<ObservableVisibleTrigger>()
            .FixedUpdateAsObservable()
            .Subscribe(x =>
            {
                // The callback runs on a fixed-update tick. Nothing in it tests visibility before
                // starting the conversation.
                Utils.DebugLog ("it became visible");

                // destroy the visible timer.
                ObservableVisibleTrigger visibleTrigger = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
                if (visibleTrigger != null)
                {
                    // Removing the trigger component that this method added also removes the
                    // component the stream was subscribed on.
                    GameObject.Destroy(visibleTrigger);
                }

                // destroy the fixedUpdate timer.
                ObservableFixedUpdateTrigger fixedUpdateTrigger = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
                if (fixedUpdateTrigger != null)
                {
                    // Destroying the fixed-update trigger ends the tick stream, so the
                    // conversation is not restarted on later fixed steps.
                    GameObject.Destroy(fixedUpdateTrigger);
                }

                // The conversation starts after both components are queued for destruction.
                TutorialController.StartConversation (dialogueID);                    
            });
    }

    public static void          ShowTutorialMessage (string msg, float duration = 2.0f)
    {
        // This forwards to the system notice, with a default duration of 2 seconds.
        MessageControllerNew.ShowSystemNotice (msg, duration);
    }

    public static void InitDialogueTranslations()
    {
        // All five Chinese language codes, including ZH_CN and ZH_SG, map to the single dialogue
        // language "ZH_TW".
        switch (LocalizationPackage.Language.CurrentLanguage())
        {
            case LanguageCode.ZH_TW:
            case LanguageCode.ZH:
            case LanguageCode.ZH_HK:
            case LanguageCode.ZH_CN:
            case LanguageCode.ZH_SG:
                PixelCrushers.DialogueSystem.DialogueManager.SetLanguage ("ZH_TW");
                break;
            default:
                // Every other language passes string.Empty to the dialogue manager.
                PixelCrushers.DialogueSystem.DialogueManager.SetLanguage (string.Empty);
                break;
        }
    }

    /// <summary>
    /// This posts progress "1" for achievement "4". The error handler is called with false here,
    /// while the tutorial and unlock posts pass true.
    /// </summary>
    public static void          GetUnobtainiumForGatchaTutorialCall()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("achievementId", "4");
        form.AddField("progress", "1");
            
        BgServer.CreatePost("player/achievement/add", form)
            .Subscribe(
                x => GetUnobtainiumForGatchaTutorialResult(x),
                ex => BgServer.ErrorResponse(ex, "Error SendAchievementCall", false)
            );
    }

    /// <summary>
    /// CheckTutorialProgress is called before the response is parsed, so the main-menu tutorial
    /// continues even when the response has no "Id" and no reward is given.
    /// </summary>
    private static void            GetUnobtainiumForGatchaTutorialResult(string result)
    {
        // continue on to tutorial controller
        if (MainMenuController.current != null &&
            MainMenuController.current.mainMenuTutorialController != null)
        {
            Utils.DebugLog (" >> calling CheckTutorialProgress");
            MainMenuController.current.mainMenuTutorialController.CheckTutorialProgress();
        }

        // The reward is added only when the parsed response has an "Id". For example, 50
        // unobtanium becomes 350.
        var jsonNode = JSONNode.Parse(result);
        if (jsonNode != null &&
            jsonNode["Id"] != null)
        {
            GameState.me.unobtanium += GACHA_TUTORIAL_UNOBTAINIUM_AMOUNT;

            // The local balance is already updated at this point. Only the display refresh and the
            // flash effect depend on the panel existing.
            if (ResourcesPanel.current != null)
            {
                Utils.DebugLog ("  >>  update unobtainiam display");
                ResourcesPanel.current.UpdatePremiumCurrencyDisplay (GameState.me.unobtanium);

                AddShinyReflectToUnobtainiumPanel ();
            }
            else
            {
                Utils.DebugLog ("  >>  cannot find resource panel");
            }
        }
    }

    /// <summary>
    /// Only the text and its parents are null-checked. ResourcesPanel.current must be set before
    /// calling, as it is at the call in GetUnobtainiumForGatchaTutorialResult.
    /// </summary>
    public static void          AddShinyReflectToUnobtainiumPanel()
    {
        if (ResourcesPanel.current.unobtainiumText == null ||
     		ResourcesPanel.current.unobtainiumText.transform == null ||
     		ResourcesPanel.current.unobtainiumText.transform.parent == null)
     		{
     			return;
     		}

        // add dissapearing reflect fx
        _2dxFX_Shiny_Reflect shinyReflectAddOn = 
     			ResourcesPanel.current.unobtainiumText.transform.parent.gameObject.AddComponent<_2dxFX_Shiny_Reflect>();
     	// The effect component is destroyed after 1.2 seconds, so the shine is brief. Each call
     	// adds its own component with its own timer.
     	GameObject.Destroy (shinyReflectAddOn, 1.2f);
    }

    /// <summary>
    /// This posts progress "1" for achievement "8". Its result handler continues into the ship-2
    /// unlock.
    /// </summary>
    public static void          GetResourceForShip2Unlock()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("achievementId", "8");
        form.AddField("progress", "1");
            
        BgServer.CreatePost("player/achievement/add", form)
            .Subscribe(
                x => GetResourceForShip2UnlockResult(x),
                ex => BgServer.ErrorResponse(ex, "Error SendAchievementCall", false)
            );
    }

    /// <summary>
    /// When the response has an "Id", 1000 credits are added locally and the unlock is attempted.
    /// For example, 200 credits become 1200 before the unlock deducts the ship's cost.
    /// </summary>
    private static void            GetResourceForShip2UnlockResult(string result)
    {
        var jsonNode = JSONNode.Parse(result);
        if (jsonNode != null &&
            jsonNode["Id"] != null)
        {
            Utils.DebugLog (">> achievement data: " + jsonNode.ToString());

            GameState.me.credits += UNLOCK_SHIP2_CREDIT;

            if (ResourcesPanel.current != null)
            {
                ResourcesPanel.current.UpdateIngameCurrencyDisplay (GameState.me.credits);
            }

            TutorialUnlockShip2 ();
        }
        else
        {
            // When there is no "Id", no credits are added and no unlock is attempted. The player
            // is still taken to fleet_manage.
            SceneLoaderController.CallSceneLoader ("fleet_manage", string.Empty, true);
        }
    }

    public static void          TutorialUnlockShip2()
    {
        bool hasShipUnlock = false;
        
        // The loop compares each owned ship's config id, not the dictionary key, against
        // UNLOCK_SHIP2_ID. It stops at the first match.
        foreach (KeyValuePair<long, PlayerShip> kv in GameState.me.ships)
        {
            if (kv.Value.ship.id == UNLOCK_SHIP2_ID) {
                hasShipUnlock = true;
                break;
            }
        }

        // When ship 2 is already owned, no request is sent, no resources change, and the
        // fleet_manage scene loads directly.
        if (hasShipUnlock)
        {
            Utils.DebugLog (" >> already unlock ship: " + UNLOCK_SHIP2_ID);
            SceneLoaderController.CallSceneLoader ("fleet_manage", string.Empty, true);
            return;
        }
        
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("shipId", UNLOCK_SHIP2_ID.ToString ());
        // A processing notice of type NoClose is shown before the request is sent.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General")+"...", MessageControllerNew.Type.NoClose);
        
        BgServer.CreatePost("player/ship/unlock3", form, null, true, null)
            .Subscribe(
                x => TutorialUnlockShip2Result(x),
                ex => BgServer.ErrorResponse(ex, "Error Unlock Ship", true)
            );
    }

    public static void  TutorialUnlockShip2Result(string result)
    {
        var jsonNode = JSONNode.Parse(result);
        // When the response has an "error" value and a "msg", the method goes straight to
        // fleet_manage without changing ships or resources.
        if (jsonNode["error"].Value != null && jsonNode["msg"] != null)
        {
            SceneLoaderController.CallSceneLoader ("fleet_manage", string.Empty, true);
            return;
        }

        // The ship is recorded only when both "status" and "id" are present. The new PlayerShip
        // takes the server's id, starts at level 1 with 0 xp, and gets status 1.
        if (jsonNode["status"] != null && jsonNode["id"] != null)
        {
            // unlock ship
            Hashtable ship_configs = GameState.configs["Ship"] as Hashtable;
            PlayerShip playerShip = new PlayerShip();
            playerShip.id = jsonNode["id"].AsLong;
            playerShip.xp = 0;
            playerShip.level = 1;
            playerShip.status = 1;
            
            // The loop stops at the first config whose id equals UNLOCK_SHIP2_ID. The steps below
            // read playerShip.ship, so they rely on the Ship config table containing that entry.
            foreach(DictionaryEntry kv in ship_configs)
            {
                Ship s = kv.Value as Ship;

                if(s.id == UNLOCK_SHIP2_ID)
                {
                    playerShip.ship = s;
                    playerShip.shipclass = playerShip.ship.shipClass;
                    break;
                }
            }
            
            // Assigning through the indexer replaces any existing entry with the same id instead
            // of adding a second one.
            GameState.me.ships[playerShip.id] = playerShip;
            
            // Reduce resource. Client side stuffs. 
            if (playerShip.ship.unlockUnobtainium == 0)
            {
                GameState.me.credits -= playerShip.ship.credits;
                GameState.me.mineral -= playerShip.ship.mineral;
                GameState.me.gas -= playerShip.ship.gas;
                GameState.me.unobtanium -= playerShip.ship.unobtainium;
                if (ResourcesPanel.current != null)
                    ResourcesPanel.current.UpdateAllDisplay();
            }
            
            // Handle the reward items
            if (jsonNode["items"] != null)
            {
                Utils.DebugLog("ship items : " + jsonNode["items"].ToString());
                
                // Each element of "items" is built through initInventory and stored in the
                // inventory under its own id.
                for (int i = 0; i < jsonNode["items"].Count; ++i)
                {
                    PlayerInventory item = new PlayerInventory();
                    item.initInventory(jsonNode["items"][i]);
                    GameState.me.inventory.Add(item.id, item);
                }
            }
        }

        // This is reached with or without a recorded ship, so any response that gets past the
        // error check ends in fleet_manage.
        SceneLoaderController.CallSceneLoader ("fleet_manage", string.Empty, true);
    }

    /// <summary>
    /// This builds a one-ship-per-side combat from fixed JSON, like StartCombatTutorial. It sets
    /// neither tutorial flag before loading combat2.
    /// </summary>
    public static void          StartCombatDebug()
    {
        Utils.DebugLog ("StartCombatDebug");

        string combatJSONString = "{\"Key\":\"explore:0\",\"PlayerId\":0,\"EnemyId\":100000,\"Data\":\"19\",\"StartTime\":0,\"Team\":[{\"PlayerShipId\":0,\"ShipId\":7,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":9,\"ItemType\":4,\"ItemRarity\":3,\"ItemOrder\":1,\"Xp\":0,\"Level\":9,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":100,\"UserId\":0,\"ShipId\":0,\"ItemId\":100,\"ItemType\":5,\"ItemRarity\":3,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":100,\"SkillId\":26,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":76,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":76,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":2,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":76,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":3,\"Xp\":0,\"Level\":1,\"Status\":2}]}],\"Enemy\":[{\"PlayerShipId\":150,\"ShipId\":57,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[{\"Id\":1017,\"UserId\":100000,\"ShipId\":150,\"ItemId\":660,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":100,\"SkillId\":154,\"SkillLevel\":1,\"IsSpecial\":false}]},{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":2},{\"Id\":1018,\"UserId\":100000,\"ShipId\":150,\"ItemId\":660,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":2,\"Xp\":0,\"Level\":1,\"Status\":2,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":100,\"SkillId\":23,\"SkillLevel\":1,\"IsSpecial\":false}]}]}],\"RegenStarted\":0}";

        // data is a JSON node
        var combatJSONNode = JSON.Parse (combatJSONString);

        CombatState.InitCombat(combatJSONNode);
        SceneLoaderController.CallSceneLoader("combat2", string.Empty, true);
    }
}
