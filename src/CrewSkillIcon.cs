/*
 * Show and Hide switch a skill entry's CanvasGroup together, so a hidden entry is fully
 * transparent and takes no clicks or raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrewSkillIcon : MonoBehaviour
{
    public CanvasGroup 	canvasGroup;
    public Skill 		skill;
    public Text 		lvText;
    public Text 		nameText;
    public Text			descText;

    public void Hide()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
    }

    public void Show()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1;
    }
}
