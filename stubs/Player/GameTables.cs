// Stands in for the engine's part of the start (the Unity player): the build's scene list and the prefabs under Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PlayerStandIn
{
    /// <summary>
    /// What the editor's build held: the scenes in build order with the game's controllers each holds, the serialized
    /// array sizes a job needs, and the Resources prefabs that carry a game component. Any other Resources path is a
    /// blank placeholder (the engine's own rule).
    /// </summary>
    public static class GameTables
    {
        public static void Register()
        {
            ArrayCounts();
            Scenes();
            Prefabs();
        }

        static void ArrayCounts()
        {
            EngineLoop.SetArrayCount(typeof(SceneLoaderInstance), "rarityStars", 5);
            EngineLoop.SetArrayCount(typeof(CustomTipPanel), "langObj", Constants.SupportedLanguages.Count);
            EngineLoop.SetArrayCount(typeof(GuildSearchPanel), "starSprites", 3);
            EngineLoop.SetArrayCount(typeof(GuildSearchPanel), "frameSprites", 4);
            EngineLoop.SetArrayCount(typeof(SettingsController), "settingsButtons", 5);   // General, Language, FAQ, ReferralCode, Testing
            EngineLoop.SetArrayCount(typeof(SettingsController), "allQualityToggles", 3);   // GameState.GameQuality
            EngineLoop.SetArrayCount(typeof(SettingsController), "FAQDetailsSubPanels", 3);   // one per FAQ entry
            EngineLoop.SetArrayCount(typeof(ObjectivesController), "ratingSprites", 4);   // stage score 0..3
            EngineLoop.SetArrayCount(typeof(CollectionsController), "frames", 8);   // one page of the collection
            EngineLoop.SetArrayCount(typeof(CombinedExploreController), "ratingsIconsLibrary", 4);
            EngineLoop.SetArrayCount(typeof(CombinedExploreController), "npcMarkers", 5);   // one per unlock level of the map
            EngineLoop.SetArrayCount(typeof(CombinedExploreController), "bountyMarkers", 3);
            EngineLoop.SetArrayCount(typeof(CombinedExploreController), "markerShipsIcons", 5);   // a fleet's 5 ships
            EngineLoop.SetArrayCount(typeof(CombinedExploreMarker), "difficultyImages", 3);   // a stage's StarRating, 1..3
            EngineLoop.SetArrayCount(typeof(SearchEventController), "searchEventMarkerButtonsList", 1);   // ShowMarker uses button 0 only
            EngineLoop.SetArrayCount(typeof(CombinedExploreController), "markerShipsClassIconsLibrary", DataNames("shipclass", "ClassName").Count());   // by ShipClassId - 1
            EngineLoop.SetArrayCount(typeof(CombinedExploreFleetManagement), "playerFleet", 9);   // 3x3 formation grid
            EngineLoop.SetArrayCount(typeof(CombinedExploreFleetManagement), "enemyFleet", 9);
            EngineLoop.SetArrayCount(typeof(Combat2), "leftFormation", 9);
            EngineLoop.SetArrayCount(typeof(Combat2), "rightFormation", 9);
            EngineLoop.SetArrayCount(typeof(Combat2), "weaponPanels", 3);   // Weapon1..3
            EngineLoop.SetArrayCount(typeof(Combat2), "allDamageInfoArray", 3);   // a line per weapon of the attacker (infoIndex), or the special's name
            EngineLoop.SetArrayCount(typeof(Combat2), "damageInfoTweenPosArray", 3);   // where those lines stack
            EngineLoop.SetArrayCount(typeof(ShipExplosionTest), "shipArray", 2);
            EngineLoop.SetArrayCount(typeof(CombatEndPanelUnityUI), "ratings", 5);   // the reply's Rating, 0..4
            EngineLoop.SetArrayCount(typeof(CombatEndPanelUnityUI), "pnlPlayerShipList", 5);   // a fleet's 5 ships
            EngineLoop.SetArrayCount(typeof(CombatEndPanelUnityUI), "pnlEnemyShipList", 5);
            foreach (string f in new[] { "PhysicalWeaponSpawnLocation", "EnergyWeaponSpawnLocation", "ExplosiveWeaponSpawnLocation" })
                EngineLoop.SetArrayCount(typeof(ShipPrefabScript), f, 1);
            EngineLoop.SetArrayCount(typeof(GachaController), "gachaRaritySprites", 9);   // up to 9 rarity stars
            EngineLoop.SetArrayCount(typeof(EquipmentController), "equipContainers", 8);   // holder index: weapons 1-3, armor, shield, engine, crew 1-2
            EngineLoop.SetArrayCount(typeof(EquipmentController), "crewDetailsSkillIcons", 3);   // a crew member's skills
        }

        // ---- scenes, in build order ----
        static void Scenes()
        {
            Scene("preload_assets", typeof(AudioManager), typeof(PreloadAssetBundlesController), typeof(PreloadSoundToggleButton));
            Scene("preload", typeof(PreloadController));   // build index 1: preload_assets loads index + 1
            Scene("prologue", typeof(CallPreload));
            Scene("main_menu", typeof(CallPreload), typeof(MainMenuController), typeof(MainMenuTutorialController), typeof(ResourcesPanel),
                typeof(SettingsController), typeof(ChangeMusicVolume), typeof(ChangeSoundVolume), typeof(TestingController),
                typeof(RatingsController), typeof(RenameController), typeof(ReferralController), typeof(AccountsLinkCtrl),
                typeof(ClickCalbeviaLink), typeof(UtilityShopController), typeof(StorageController), typeof(GachaController),
                typeof(GuildController), typeof(InboxController), typeof(AchievementSystemController), typeof(GoogleAchievementController),
                typeof(ObjectivesController), typeof(CollectionsController), typeof(ObjectivesSystemController), typeof(DailyLoginRewardController),
                typeof(AnnouncementController), typeof(InfamyPanelController), typeof(PhotonChatUI.ChatUI), typeof(ShareController),
                typeof(MainMenuShipsCameraRotate));
            Scene("fleet_manage", typeof(CallPreload), typeof(EquipmentController), typeof(HangarTutorialController), typeof(PowerupController),
                typeof(ShipyardController), typeof(ResourcesPanel));
            Type[] map = { typeof(CallPreload), typeof(CombinedExploreController), typeof(CombinedExploreFleetManagement),
                typeof(SearchEventController), typeof(ResourceNodeController), typeof(GetMoreController), typeof(ObjectivesController),
                typeof(CollectionsController), typeof(ResourcesPanel) };
            Scene("explore_combined", map);
            Scene("combat2", typeof(CallPreload), typeof(Combat2), typeof(CombatUIUtil), typeof(CombatEndPanelUnityUI), typeof(CombatEndClick), typeof(LootPanelUnityUI),
                typeof(ShareController));
            Scene("explore_area", map);   // the campaign shortcut's: the map whose stage nodes open CombinedExploreController's campaign panel
            // The developers' test scenes (no game scene loads them), named after their scripts.
            Scene("TestScene", typeof(TestSceneScript));
            Scene("ShipSpecialTest", typeof(ShipSpecialTestScript));
            Scene("ShipSpecialTurretTest", typeof(ShipSpecialTurretTestScript));
            Scene("TestShipExplode", typeof(TestShipExplode));
            Scene("ShipExplosionTest", typeof(ShipExplosionTest));
            Scene("CombatTest", typeof(CombatTest));
            Scene("TestUniRx", typeof(TestUniRx));
            Scene("DialogueTest", typeof(DialogueTestScript));
        }

        // Every scene of the build also holds the UI's Canvas (which popups hide and restore) and EventSystem; SceneWiring
        // comes first, to join objects before any awakes.
        static void Scene(string name, params Type[] components)
        {
            EngineLoop.RegisterScene(name, new[] { typeof(SceneWiring) }.Concat(components).Concat(new[] { typeof(Canvas), typeof(EventSystem) }).ToArray());
        }

        /// <summary>A scene field whose object carries a game component (owner, field, component): templates the code clones,
        /// buttons with a handler of their own.</summary>
        static readonly object[][] Carried =
        {
            new object[] { typeof(EquipmentController), "upgradeShipButton", typeof(OpenPowerupPanelClick) },
            new object[] { typeof(EquipmentController), "equipmentNewGUIIconPrefab", typeof(EquipmentNewGUIIcon) },
            new object[] { typeof(EquipmentController), "shipIconPrefab", typeof(HangarShipIcon) },
            new object[] { typeof(EquipmentController), "equipContainers", typeof(EquipmentIconEquippedHolder) },
            new object[] { typeof(EquipmentController), "inventoryPanelPowerUpButton", typeof(OpenPowerupPanelClick) },
            new object[] { typeof(EquipmentController), "inventoryPanelSetAsLeaderButton", typeof(SetAsLeaderButton) },
            new object[] { typeof(EquipmentController), "sortLevelButton", typeof(SortButton) },
            new object[] { typeof(EquipmentController), "sortRarityButton", typeof(SortButton) },
            new object[] { typeof(ShipyardController), "shipIconPrefab", typeof(ShipyardShipIcon) },
            new object[] { typeof(StorageController), "inventoryIconPrefab", typeof(EquipmentNewGUIIcon) },
            new object[] { typeof(GachaController), "crewGachaAvatarSpriteHolder", typeof(Animator) },   // "TeleportIn"
            new object[] { typeof(GachaController), "crewGachaAvatarSpriteHolder", typeof(CrewAnimEventHandler) },   // its animation's event
            new object[] { typeof(GachaController), "itemGachaFXModelRare", typeof(Animation) },   // the chest's "open"
            new object[] { typeof(GachaController), "itemGachaFXModelStandard", typeof(Animation) },
            new object[] { typeof(ObjectivesController), "missionPanelPrefab", typeof(ObjectivesMissionPanel) },
            new object[] { typeof(CombatEndPanelUnityUI), "prefabCrew", typeof(EquipmentNewGUIIcon) },
            new object[] { typeof(CombinedExploreController), "npcMarkers", typeof(Button) },
            new object[] { typeof(CombinedExploreController), "bountyMarkers", typeof(Button) },
            new object[] { typeof(CombinedExploreController), "markerShipsIcons", typeof(CombinedExploreShipIcon) },
            new object[] { typeof(SearchEventController), "searchEventMarkerButtonsList", typeof(SearchEventMarker) },
            new object[] { typeof(SearchEventController), "resultsLootItemHolder", typeof(EquipmentNewGUIIcon) },
            new object[] { typeof(Combat2), "allDamageInfoArray", typeof(DamageInfoUnityUIScript) },
        };

        internal static void WireScene(string scene)
        {
            foreach (object[] t in Carried)
                foreach (Object owner in Object.FindObjectsOfType((Type)t[0]))
                {
                    object v = ((Type)t[0]).GetField((string)t[1]).GetValue(owner);
                    foreach (object o in v as Array ?? new[] { v })   // one object, or each element of an array
                    {
                        GameObject go = o as GameObject ?? ((Component)o).gameObject;
                        EngineLoop.FillSerializedFields(go.AddComponent((Type)t[2]));
                    }
                }
            // Storage icons are not equippable (set in the editor; the code never sets it).
            StorageController storage = Object.FindObjectOfType<StorageController>();
            if (storage != null) storage.inventoryIconPrefab.GetComponent<EquipmentNewGUIIcon>().isEquippable = false;
            Action wire;
            if (Wiring.TryGetValue(scene == "explore_area" ? "explore_combined" : scene, out wire)) wire();   // the same map
        }

        /// <summary>Scene objects that share a GameObject in the editor's scene, joined before anything awakes.</summary>
        internal static readonly Dictionary<string, Action> Wiring = new Dictionary<string, Action>
        {
            // The menu's ship display: a 3x3 grid of holders under shipHolder.
            { "main_menu", () =>
                {
                    Transform ships = Object.FindObjectOfType<MainMenuController>().shipHolder.transform;
                    for (int row = 0; row < 3; row++)
                        for (int col = 0; col < 3; col++) new GameObject("Ship_Grid_row" + row + "_col" + col).transform.SetParent(ships, false);
                    // Each storage list ends with its expand button.
                    StorageController storage = Object.FindObjectOfType<StorageController>();
                    foreach (GameObject list in new[] { storage.crewInventoryScrollContainer, storage.partsInventoryScrollContainer })
                    {
                        GameObject expand = new GameObject("Expand Storage Button");
                        expand.transform.SetParent(list.transform, false);
                        ExpandSlotButton button = AddInside<ExpandSlotButton>(expand);
                        expand.AddComponent<Button>().onClick.AddListener(button.ButtonClick);
                    }
                    // The achievement lists sit inside their tabs; the daily tab is the one open.
                    AchievementSystemController ach = Object.FindObjectOfType<AchievementSystemController>();
                    ach.longtermTab.SetActive(false);
                    ach.socialTab.SetActive(false);
                    ach.dailyContainer.transform.SetParent(ach.dailyTab.transform, false);
                    ach.longtermContainer.transform.SetParent(ach.longtermTab.transform, false);
                    ach.socialContainer.transform.SetParent(ach.socialTab.transform, false);
                    MenuHub();
                } },
            // The fleet panel is the object that carries CombinedExploreFleetManagement, with its CanvasGroup.
            { "explore_combined", () =>
                {
                    CombinedExploreFleetManagement fleet = Object.FindObjectOfType<CombinedExploreFleetManagement>();
                    fleet.gameObject.AddComponent<CanvasGroup>();
                    // The ship pool takes ships dropped back; its own image shows it (its children are the ship icons).
                    FleetManageShipDropRemove pool = fleet.PlayerShipList.gameObject.AddComponent<FleetManageShipDropRemove>();
                    pool.receivingImage = pool.containerImage = fleet.PlayerShipList;
                    Object.FindObjectOfType<CombinedExploreController>().fleetPanel = fleet.gameObject;
                    // The map's objectives panel is saved closed (ObjectivesController only opens and closes it).
                    Object.FindObjectOfType<ObjectivesController>().mainPanel.SetActive(false);
                    // The bounty markers are set to that kind in the editor (the code never sets markerType).
                    CombinedExploreController map = Object.FindObjectOfType<CombinedExploreController>();
                    foreach (CombinedExploreMarker marker in map.bountyMarkers)
                        marker.markerType = CombinedExploreMarker.MarkerType.Bounty;
                    // The campaign panel holds its texts and buttons (Yes with its fuel cost, Locked); its Yes goes on to the fleet panel.
                    foreach (Component part in new Component[] { map.campaignPanelImage, map.campaignStageTitle, map.campaignNodeTitle, map.campaignDesc,
                        map.txtCampaignPanelCloseButton, map.campaignYesButton.transform, map.campaignLockedButton.transform })
                        part.transform.SetParent(map.campaignPanel.transform, false);
                    map.txtCampaignPanelYesUseButton.transform.SetParent(map.campaignYesButton.transform, false);
                    map.campaignYesFuelValueText.transform.SetParent(map.campaignYesButton.transform, false);
                    map.txtCampaignPanelLockedButton.transform.SetParent(map.campaignLockedButton.transform, false);
                    map.campaignYesButton.AddComponent<Button>().onClick.AddListener(map.ShowFleetManage);
                } },
            // The hangar: equipped slots by holder index, the scrolling inventory list, its sort buttons; the power-up
            // screen's six ingredient slots, its list's icon template and the result's seven stars.
            { "fleet_manage", () =>
                {
                    EquipmentController ec = Object.FindObjectOfType<EquipmentController>();
                    Item.Type[] types = { Item.Type.Weapon, Item.Type.Weapon, Item.Type.Weapon, Item.Type.Armor, Item.Type.Shield, Item.Type.Engine, Item.Type.Crew, Item.Type.Crew };
                    int[] orders = { 1, 2, 3, 1, 1, 1, 1, 2 };
                    for (int i = 0; i < ec.equipContainers.Length; i++)
                    {
                        EquipmentIconEquippedHolder holder = ec.equipContainers[i].GetComponent<EquipmentIconEquippedHolder>();
                        holder.itemType = types[i];
                        holder.itemOrder = orders[i];
                    }
                    OpenPowerupPanelClick upgrade = ec.upgradeShipButton.GetComponent<OpenPowerupPanelClick>();
                    upgrade.enhanceType = PowerupController.EnhanceType.Ship;
                    upgrade.enhanceMode = PowerupController.EnhanceMode.Upgrade;
                    ec.shipyardButton.onClick.AddListener(Object.FindObjectOfType<ShipyardController>().ShowButtonClick);
                    foreach (Button b in new[] { ec.inventoryPanelPowerUpButton, ec.inventoryPanelSetAsLeaderButton })
                        new GameObject("Text", typeof(Text)).transform.SetParent(b.transform, false);   // the button's label
                    GameObject scroll = new GameObject("inventoryScrollView", typeof(ScrollRect));
                    scroll.transform.SetParent(ec.iconsScrollPanel.transform.parent, false);
                    ec.iconsScrollPanel.transform.SetParent(scroll.transform, false);
                    SortButton byLevel = ec.sortLevelButton.GetComponent<SortButton>(), byRarity = ec.sortRarityButton.GetComponent<SortButton>();
                    byLevel.sortType = ItemSort.Type.Level;
                    byRarity.sortType = ItemSort.Type.Rarity;
                    byLevel.sortController = byRarity.sortController = ItemSort.Controller.ShipyardInventory;
                    PowerupController pc = Object.FindObjectOfType<PowerupController>();
                    for (int i = 1; i <= 6; i++)
                    {
                        GameObject slot = new GameObject("Item" + i, typeof(SelectPowerupIngredientsClick));
                        slot.transform.SetParent(pc.selectedComponentsHolder.transform, false);
                        AddInside<PowerupIcon>(slot);
                    }
                    GameObject template = new GameObject("Powerup Item Icon", typeof(PowerupInventoryItemIcon));
                    template.transform.SetParent(pc.inventoryPanelItemsHolder.transform, false);
                    AddInside<PowerupIcon>(template);
                    for (int i = 1; i <= 7; i++) new GameObject("Star" + i, typeof(Image)).transform.SetParent(pc.resultsRarityPanel.transform, false);
                    // The hangar tutorial's mock icons, named as its displayEquipInfo tells them apart, each with its tap area inside.
                    HangarTutorialController ht = Object.FindObjectOfType<HangarTutorialController>();
                    foreach (object[] icon in new[] {
                        new object[] { ht.spaceCannonIcon, "Weap1", null }, new object[] { ht.gaussAutoannonIcon, "Weap2", null },
                        new object[] { ht.spaceTorpedoIcon, "Weap3", ht.spaceTorpedoIconClickArea }, new object[] { ht.terasteelPlatingIcon, "Armor", ht.terasteelPlatingIconClickArea },
                        new object[] { ht.kineticShellIcon, "Shield", ht.kineticShellIconClickArea }, new object[] { ht.kineticShell2Icon, "ShieldOld", null },
                        new object[] { ht.fluxEngineIcon, "Engine", ht.fluxEngineIconClickArea }, new object[] { ht.scannerProbeIcon, "Crew", ht.scannerProbeIconClickArea },
                        new object[] { ht.crewLuciaIcon, "Lucia", null }, new object[] { ht.crewHoshizoraIcon, "Hoshizora", ht.crewHoshizoraIconClickArea } })
                    {
                        GameObject go = (GameObject)icon[0];
                        go.name = (string)icon[1];
                        Button area = (Button)icon[2] ?? new GameObject("clickArea", typeof(Button)).GetComponent<Button>();
                        area.transform.SetParent(go.transform, false);
                    }
                } },
            // The battle's action panels are skill buttons bound to the battle's handlers.
            // The test scenes' ship: an object named "Ship" (the specials' tests find it by name) or the script's field.
            { "ShipSpecialTest", () => TestShip(new GameObject("Ship")) },
            { "ShipSpecialTurretTest", () => TestShip(new GameObject("Ship")) },
            { "TestShipExplode", () => TestShip(Object.FindObjectOfType<TestShipExplode>().ship) },
            { "ShipExplosionTest", () => { foreach (GameObject ship in Object.FindObjectOfType<ShipExplosionTest>().shipArray) TestShip(ship); } },
            { "combat2", () =>
                {
                    Combat2 combat = Object.FindObjectOfType<Combat2>();
                    SkillButton(combat.basicAtkPanel, () => combat.ToggleShipAction(1));
                    SkillButton(combat.ultiPanel, () => combat.ToggleShipAction(2));
                    SkillButton(combat.defendPanel, () => combat.ToggleShipAction(4));
                    for (int i = 0; i < combat.weaponPanels.Length; i++)
                    {
                        int weapon = i;
                        SkillButton(combat.weaponPanels[i], () => combat.ToggleWeaponActivation(weapon));
                    }
                    // Each formation cell is a tappable grid cell (row*3+col) naming its side and place.
                    for (int i = 0; i < 9; i++)
                        foreach (bool team in new[] { true, false })
                        {
                            GridInfo cell = (team ? combat.leftFormation : combat.rightFormation)[i].AddComponent<GridInfo>();
                            cell.isTeam = team; cell.row = i / 3; cell.col = i % 3;
                        }
                    CombatEndPanelUnityUI end = Object.FindObjectOfType<CombatEndPanelUnityUI>();
                    foreach (GameObject row in end.pnlPlayerShipList.Concat(end.pnlEnemyShipList))
                        EngineLoop.FillSerializedFields(row.AddComponent<CombatEndPlayerShipUnityUI>());
                } },
        };

        // The hub's sub-menus, bottom bar, cover-flow shortcuts, hangar drag area and settings controls, as the scene joins them.
        static void MenuHub()
        {
            MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
            SettingsController settings = Object.FindObjectOfType<SettingsController>();
            RatingsController ratings = Object.FindObjectOfType<RatingsController>();
            menu.ratingsPromptPanel = ratings.mainPanel;
            // Panels the scene holds closed until their buttons open them (the back key closes the first one open).
            Object.FindObjectOfType<ObjectivesController>().mainPanel.SetActive(false);
            Object.FindObjectOfType<AchievementSystemController>().mainPanel.SetActive(false);
            menu.submenu_panels = new[] { settings.gameObject, ratings.mainPanel, Object.FindObjectOfType<RenameController>().mainPanel,
                Object.FindObjectOfType<ReferralController>().referralCodeInputPanel };
            MainMenuTutorialController bar = Object.FindObjectOfType<MainMenuTutorialController>();
            foreach (object[] b in new[] { new object[] { bar.SettingsButton, settings.gameObject, "Settings" }, new object[] { bar.HangarButton, null, "Fleet" },
                new object[] { bar.SortieButton, null, "Sortie" }, new object[] { bar.ShopButton, Object.FindObjectOfType<GachaController>().gameObject, "Shops" } })
            {
                ShowSubMenuButtonClick show = ((Button)b[0]).gameObject.AddComponent<ShowSubMenuButtonClick>();
                show.target_sub_menu = (GameObject)b[1];
                show.target_sub_menu_name = (string)b[2];
                ((Button)b[0]).onClick.AddListener(show.OnClick);
            }
            // The black market's premium buttons that the tutorial bar points at (hire elite crew, buy a rare crate).
            foreach (object[] b in new[] { new object[] { bar.PremiumCrewBuyButton, GachaController.GachaType.Crew, GachaController.GachaID.Crew_Elite_Buy },
                new object[] { bar.PremiumItemBuyButton, GachaController.GachaType.Item, GachaController.GachaID.Item_Rare_Crate_Buy } })
            {
                GachaButtonClick buy = ((Button)b[0]).gameObject.AddComponent<GachaButtonClick>();
                buy.gachaType = (GachaController.GachaType)b[1];
                buy.gachaID = (GachaController.GachaID)b[2];
                buy.quantity = 1;
                ((Button)b[0]).onClick.AddListener(buy.OnClick);
            }
            foreach (MainMenuCoverFlowButton.ButtonType t in new[] { MainMenuCoverFlowButton.ButtonType.StorageParts, MainMenuCoverFlowButton.ButtonType.ResearchBase,
                MainMenuCoverFlowButton.ButtonType.ShopMisc, MainMenuCoverFlowButton.ButtonType.ExploreSortie, MainMenuCoverFlowButton.ButtonType.ExploreCampaign })
            {
                GameObject go = new GameObject("Cover" + t);
                go.transform.SetParent(menu.mainMenuPanel.transform, false);
                MainMenuCoverFlowButton cover = go.AddComponent<MainMenuCoverFlowButton>();
                cover.buttonType = t;
                go.AddComponent<Button>().onClick.AddListener(cover.OnClick);
            }
            Object.FindObjectOfType<MainMenuShipsCameraRotate>().camera_parent = menu.main_camera_parent;
            ChangeMusicVolume music = Object.FindObjectOfType<ChangeMusicVolume>();
            ChangeSoundVolume sound = Object.FindObjectOfType<ChangeSoundVolume>();
            music.thisSlider = settings.musicVolumeSlider;
            sound.thisSlider = settings.soundVolumeSlider;
            settings.musicVolumeSlider.onValueChanged.AddListener(v => music.OnValueChanged());
            settings.soundVolumeSlider.onValueChanged.AddListener(v => sound.OnValueChanged());
            settings.notificationsToggle.onValueChanged.AddListener(on => settings.ToggleNotificationsClick());
            // One toggle per language in the language group; turning one on changes the language.
            foreach (string code in Constants.SupportedLanguages.Values.Distinct())
            {
                GameObject go = new GameObject("Language" + code, typeof(Toggle));
                go.transform.SetParent(settings.languageGroup.transform, false);
                go.AddComponent<SelectLanguageButton>().languageCode = code;
                Toggle toggle = go.GetComponent<Toggle>();
                toggle.group = settings.languageGroup;
                toggle.onValueChanged.AddListener(on => { if (on) settings.OnChangeLanguage(); });
            }
        }

        static void TestShip(GameObject ship)
        {
            EngineLoop.FillSerializedFields(ship.AddComponent<ShipPrefabScript>());   // its FracturedObject in a child
        }

        static void SkillButton(GameObject panel, UnityAction onClick)
        {
            Button button = panel.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            SkillBtnUnityUI skill = panel.AddComponent<SkillBtnUnityUI>();
            skill.btn = button;
            EngineLoop.FillSerializedFields(skill);
        }

        // ---- Resources prefabs ----
        static void Prefabs()
        {
            // The loading and message canvases are kept across scene loads (the code keeps static references to them).
            Resources.RegisterPrefab("GUI/Panels/SceneLoaderCanvas", typeof(Canvas), typeof(SceneLoaderInstance), typeof(KeepAcrossScenes));
            Resources.RegisterPrefab("GUI/Panels/MessageCanvas", typeof(Canvas), typeof(MessageControllerInstance), typeof(KeepAcrossScenes));
            Resources.RegisterPrefab("GUI/Panels/ShopPopupCanvas", typeof(Canvas), typeof(ShopPopupInstance));
            Resources.RegisterPrefab("GUI/Panels/ItemDetailsCanvas", typeof(Canvas), typeof(DetailsControllerInstance));
            Resources.RegisterPrefab("GUI/Panels/IAPManagerInstance", typeof(Canvas), typeof(IAPManagerInstance));
            Resources.RegisterPrefab("GUI/Panels/AchievementItemPanel", typeof(AchievementItemPanel));
            Resources.RegisterPrefab("GUI/Guild/MemberPanel", typeof(GuildMemberPanel));
            Resources.RegisterPrefab("GUI/Guild/GuildSearchPanel", typeof(GuildSearchPanel));
            Resources.RegisterPrefab("GUI/CombatShipStatusUnity", typeof(CombatShipStatusUnityUIScript));
            Resources.RegisterPrefab("GUI/PopupTextUnityUI", typeof(PopupTextUnityScript));
            Resources.RegisterPrefab("GUI/ExploreCombined/Stage Node Marker Button", typeof(Button), typeof(StageNodeMarker));
            Root<StageNodeMarker>("GUI/ExploreCombined/Stage Node Marker Button").markerType = CombinedExploreMarker.MarkerType.Node;   // set in the prefab
            Resources.RegisterPrefab("GUI/ExploreCombined/Resource Node Marker Button", typeof(Button), typeof(ResourceNodeMarker));
            Resources.RegisterPrefab("GUI/ExploreCombined/Formation Ship Icon Holder", typeof(Image), typeof(FleetManageShipIcon), typeof(FleetManageShipDrop));
            Resources.RegisterPrefab("GUI/ExploreCombined/Formation Ship Icon", typeof(Image), typeof(CanvasGroup), typeof(FleetManageShipIcon), typeof(FleetManageShipDrag));

            // Ship models: every ship of the game data, the fallback model and the bomber the specials pool.
            foreach (string ship in DataNames("ship", "ShipPrefab").Concat(new[] { "VonHoeppner", "MolochHeavyBomber" }))
            {
                Resources.RegisterPrefab("Ships/" + ship, typeof(ShipPrefabScript));
                AddInside<ShipColliderScript>(Root<ShipPrefabScript>("Ships/" + ship).ShipCollider);
            }
            Resources.RegisterPrefab("Ships/RayStormHelper", typeof(RayStormScript));
            Resources.RegisterPrefab("Ships/RayStormOnHitHelper", typeof(RayStormOnHitHelper));
            Resources.RegisterPrefab("Ships/MechaSpecialHelper", typeof(MechaSpecialScript));
            foreach (string fx in DataNames("weapon", "PrefabWeapon").Concat(new[] { "fx_CannonProjectile", "fx_CannonProjectile2", "fx_CannonProjectile3", "fx_Missile", "fx_Missile2", "fx_Fireball2" }))
                Resources.RegisterPrefab("FX/" + fx, typeof(ProjectilePrefabScript));
            foreach (string shield in DataNames("shield", "ShieldPrefab"))
                Resources.RegisterPrefab("FX/Shield/" + shield, typeof(ShipShieldColliderScript));

            // The picture tip: one child per language, named by its code.
            CustomTipPanel tips = AddInside<CustomTipPanel>(Root<SceneLoaderInstance>("GUI/Panels/SceneLoaderCanvas").customTipsContainerPanel);
            string[] codes = Constants.SupportedLanguages.Values.ToArray();
            for (int i = 0; i < tips.langObj.Length; i++) tips.langObj[i].name = codes[i];

            // The message dialog's buttons call its handlers, as the prefab wires them.
            MessageControllerInstance message = Root<MessageControllerInstance>("GUI/Panels/MessageCanvas");
            message.yesButton.onClick.AddListener(message.ConfirmButtonClick);
            message.noButton.onClick.AddListener(message.CancelButtonClick);
            message.closeButton.onClick.AddListener(message.HideButtonClick);
            message.downloadButton.onClick.AddListener(message.DownloadNewVersionButtonClick);

            // The shop: each tab holds an item for the first package of its kind.
            ShopPopupInstance shop = Root<ShopPopupInstance>("GUI/Panels/ShopPopupCanvas");
            ShopItem(shop.creditsTabPanel, ShopPopupController.PACKAGE_IDS.credits_10k);
            ShopItem(shop.fuelTabPanel, ShopPopupController.PACKAGE_IDS.fuel_50);
            ShopItem(shop.bountyTabPanel, ShopPopupController.PACKAGE_IDS.bounty_3);
            ShopItem(shop.mineralsTabPanel, ShopPopupController.PACKAGE_IDS.mineral_50);
            ShopItem(shop.gasTabPanel, ShopPopupController.PACKAGE_IDS.gas_50);
        }

        static T Root<T>(string path) where T : Component { return ((GameObject)Resources.Load(path)).GetComponent<T>(); }

        // Adds a component to an object inside a prefab, its serialized fields filled as the prefab's are.
        static T AddInside<T>(GameObject inside) where T : Component
        {
            T c = inside.AddComponent<T>();
            EngineLoop.FillSerializedFields(c);
            return c;
        }

        static void ShopItem(GameObject tab, ShopPopupController.PACKAGE_IDS package)
        {
            AddInside<ShopItemPanel>(tab).packageId = package;
        }

        // The distinct values of one key in a table of the game server stand-in's data (data/<table>.json).
        static IEnumerable<string> DataNames(string table, string key)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "data", table + ".json");
            if (!File.Exists(file)) return new string[0];
            List<string> names = new List<string>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                foreach (JsonElement row in doc.RootElement.EnumerateArray())
                {
                    JsonElement v;
                    if (row.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String && v.GetString() != "") names.Add(v.GetString());
                }
            return names.Distinct().ToList();
        }
    }

    /// <summary>On a prefab's root: the instance survives scene loads (DontDestroyOnLoad), as the game's canvases expect.</summary>
    public class KeepAcrossScenes : MonoBehaviour
    {
        void Awake() { DontDestroyOnLoad(gameObject); }
    }

    /// <summary>First object of every scene: joins its objects (GameTables.WireScene) once every field is filled.</summary>
    public class SceneWiring : MonoBehaviour
    {
        void Awake() { GameTables.WireScene(SceneManager.GetActiveScene().name); }
    }
}
