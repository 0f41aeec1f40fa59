/*
 * On a pointer click, passes this button's configured quality level to the settings controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeQualityButton : MonoBehaviour, IPointerClickHandler
{
	public GameState.GameQuality thisQuality;

	public void OnPointerClick(PointerEventData eventData)
	{
		SettingsController.current.ChangeQualityClick(thisQuality);
	}
}
