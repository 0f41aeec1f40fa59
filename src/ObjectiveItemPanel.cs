/*
 * Holds one objective row's description, progress text and tick image; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;


public class ObjectiveItemPanel : MonoBehaviour {

    public Text objectiveDescriptionLabel;
    public Text objectiveProgressLabel;
    public Image tickImage;

	void Start () {
		
	}
	
	void Update () {
		
	}
}
