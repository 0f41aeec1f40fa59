/*
 * Each ProcessEndFlow call acts on Combat2.combatEndState: an empty state is set to loot and shows
 * the loot screen, loot shows the end summary, and summary returns to the main menu.
 */
using UnityEngine;

public class CombatEndClick : MonoBehaviour
{
    void Update()
    {
        // Escape advances the flow only from the loot screen.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            if (Combat2.current && Combat2.combatEndState == "loot") {
                ProcessEndFlow();
            }
        }
    }

    public void ProcessEndFlow()
    {
        if (Combat2.current != null) {
            if (Combat2.combatEndState == string.Empty) {
                Combat2.combatEndState = "loot";
                Combat2.current.DisplayLoot();
            }
            else if (Combat2.combatEndState == "loot") {
                Combat2.current.DisplayEndSummary();
            }
            else if (Combat2.combatEndState == "summary") {
                Combat2.current.BackToMainMenu();
            }
        }
    }
}
