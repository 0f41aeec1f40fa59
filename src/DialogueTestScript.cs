using UnityEngine;
using PixelCrushers.DialogueSystem;

public class DialogueTestScript : MonoBehaviour 
{
    #region Monobehaviour Functions
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyUp(KeyCode.Q))
		{
			// Each Q release starts the conversation again.
			DialogueManager.StartConversation("CombatTutorial2");
		}
	}
    #endregion

    #region Dialogue Events
    /// <summary>
    /// Dialogues finished.
    /// triggering through playmaker
    /// </summary>
    public void DialogueEnded()
    {
        // Called from outside this script when the conversation ends.
        Utils.DebugLog("Dialogue has ended");
    }
    #endregion
}
