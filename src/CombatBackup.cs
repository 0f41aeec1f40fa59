/*
 * Saves an in-progress combat to PlayerPrefs under fixed keys and later restores it for the same
 * player. SetBackup writes the fleet data, combat type and scene name, plus stage, area and
 * resource node values when a stage is selected. HasBackup and LoadBackup accept a backup only
 * when the stored user id is nonzero and equals GameState.me.id, and both fleet data and type are
 * non-empty. LoadBackup then rebuilds CombatState, re-selects the area and stage for explore
 * combats, and loads the saved scene. Clear blanks the user, fleet, type, stage, difficulty and
 * area keys.
 */
using UnityEngine;
using SimpleJSON;

public static class CombatBackup
{
    public static void SetBackup(string combat, string type, string sceneName = "combat")
    {
        // The player id is stored so that a backup left by another account on the same device is
        // ignored by HasBackup and LoadBackup.
        PlayerPrefs.SetString("CombatBackupUser", GameState.me.id.ToString());
        PlayerPrefs.SetString("CombatBackupFleetData", combat);
        PlayerPrefs.SetString("CombatBackupType", type);
        PlayerPrefs.SetString("CombatScene", sceneName);
        // The stage, difficulty, area and resource node keys are written only when a stage is
        // selected; otherwise the values from an earlier backup stay in place.
        if (CombatState.selectedStage != null) {
            PlayerPrefs.SetString("CombatBackupPlayerStageId", CombatState.selectedStage.id.ToString());
            PlayerPrefs.SetInt("CombatBackupStageDifficulty", CombatState.selectedStage.difficulty);
            if (CombatState.selectedArea != null) {
                PlayerPrefs.SetString("CombatBackupPlayerAreaId", CombatState.selectedArea.id.ToString());
            }
            PlayerPrefs.SetInt("CombatBackupResourceNodeId", CombatState.resourceNodeId);
        }
    }

    public static void Clear()
    {
        PlayerPrefs.SetString("CombatBackupUser", string.Empty);
        PlayerPrefs.SetString("CombatBackupFleetData", string.Empty);
        PlayerPrefs.SetString("CombatBackupType", string.Empty);
        PlayerPrefs.SetString("CombatBackupPlayerStageId", string.Empty);
        PlayerPrefs.SetInt("CombatBackupStageDifficulty", 0);
        PlayerPrefs.SetString("CombatBackupPlayerAreaId", string.Empty);
    }

    public static void LoadBackup()
    {
        long id = 0;
        long.TryParse(PlayerPrefs.GetString("CombatBackupUser", string.Empty), out id);
        // An empty or unparsable user string leaves id at 0, so the method returns before anything
        // is restored.
        if (id == 0 || id != GameState.me.id) { return; }
        var fleetString = PlayerPrefs.GetString("CombatBackupFleetData", string.Empty);
        var type = PlayerPrefs.GetString("CombatBackupType", string.Empty);
        if (fleetString == string.Empty || type == string.Empty) { return; }
        var json = BgServer.HasError(fleetString);
        if (json == null) { return; } 
        CombatState.state = type;
        CombatState.InitCombat(json);

        if (CombatState.state == "explore") {
            //Rebuild player stage
            long playerAreaId = 0;
            long.TryParse(PlayerPrefs.GetString("CombatBackupPlayerAreaId", "0"), out playerAreaId);
            long playerStageId = 0;
            long.TryParse(PlayerPrefs.GetString("CombatBackupPlayerStageId", "0"), out playerStageId);
            int difficulty = PlayerPrefs.GetInt("CombatBackupStageDifficulty",0);
            // These fresh objects remain selected when no owned area or stage matches the saved
            // ids.
            CombatState.selectedArea = new PlayerArea();
            CombatState.selectedStage = new PlayerStage();
            foreach (var kvp in GameState.me.areas) {
                var pa = kvp.Value;
                if (pa.id == playerAreaId) {
                    CombatState.selectedArea = pa;
                    break;
                }
            }
            foreach (var kvp in GameState.me.stages) {
                var ps = kvp.Value;
                // A stage matches only when both its id and its difficulty equal the saved values.
                if (ps.difficulty == difficulty && playerStageId == ps.id) {
                    CombatState.selectedStage = ps;
                }
            }
            CombatState.resourceNodeId = PlayerPrefs.GetInt("CombatBackupResourceNodeId", 0);
        }

        var sceneName = PlayerPrefs.GetString("CombatScene", "combat");

		// A combat2 scene sets the return scene to explore_combined, while any other scene leaves
		// the existing override unchanged.
		if( sceneName == "combat2" )
		{
			CombatState.returnSceneOverride = "explore_combined";
		}
		SceneLoaderController.CallSceneLoader(sceneName);
    }

    public static bool HasBackup()
    {
        long id = 0;
        long.TryParse(PlayerPrefs.GetString("CombatBackupUser", string.Empty), out id);
        if (id == 0 || id != GameState.me.id) { return false; }
        var fleetString = PlayerPrefs.GetString("CombatBackupFleetData", string.Empty);
        var type = PlayerPrefs.GetString("CombatBackupType", string.Empty);
        if (fleetString == string.Empty || type == string.Empty) { return false; }
        return true;
    }
}
