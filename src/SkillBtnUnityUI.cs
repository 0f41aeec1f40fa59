/*
 * Holds inspector references to one skill button's overlays, labels, icon and arrows; it has no
 * behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillBtnUnityUI : MonoBehaviour
{
	public Image activeOverlay;
	
	public Text cooldownLabel;
	
	public Text accuracyLabel;
	
	public Image cooldownOverlay;
	
	public Image readyOverlay;
	
	public RawImage iconSprite;
	
	public Button btn;
	
	public GameObject upArrow;
	
	public GameObject downArrow;
}
