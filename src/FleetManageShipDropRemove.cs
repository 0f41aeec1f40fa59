/*
 * Serves as a drop area that takes equipped ship icons off the formation. It tints only when an
 * equipped FleetManageShipIcon with a sprite is hovered, and restores the OnEnable color on exit
 * or drop. On drop it asks CombinedExploreFleetManagement.current to unequip the dragged ship.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FleetManageShipDropRemove : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{	
	public Image containerImage;
	public Image receivingImage;
	private Color normalColor;
	public Color highlightColor = Color.yellow;
	
	public void OnEnable ()
	{
		if (containerImage != null) {
			normalColor = containerImage.color;
		}
	}

		
	#region IDropHandler implementation
	
	public void OnDrop (PointerEventData data)
	{				
		containerImage.color = normalColor;

		if (data == null)
			return;

		GameObject dropped = data.pointerDrag;
		if (dropped == null)
			return;

		if(dropped.name == "Ships Panels") {
			return;
		}
			
		if (receivingImage == null) {
			return;
		}

		// Any exception from the lookup or the unequip call is logged as a warning instead of
		// propagating out of the event handler.
		try {
			FleetManageShipIcon draglink = dropped.GetComponent<FleetManageShipIcon> ();
			if (draglink == null || !draglink.isEquipped)
				return;

			// The Unity null check also skips a manager that has been destroyed.
			if(CombinedExploreFleetManagement.current)
				CombinedExploreFleetManagement.current.UnequipShip (draglink);

		} catch {
			Debug.LogWarning("Ships Panel drag drop error detected");
		}
	
	}
	
	#endregion
	
	#region IPointerEnterHandler implementation
	
	public void OnPointerEnter (PointerEventData data)
	{
		if (containerImage == null)
			return;
		
		Sprite dropSprite = GetDropSprite (data);
		if (dropSprite == null)
			return;
		
		// pointerDrag is non-null here because GetDropSprite returns a sprite only after finding
		// it.
		GameObject dropped = data.pointerDrag;
		FleetManageShipIcon draglink = dropped.GetComponent<FleetManageShipIcon> ();
		if(draglink == null) 
			return;
		
		if(!draglink.isEquipped) 
			return;
		
		containerImage.color = highlightColor;
	}
	
	#endregion
	
	#region IPointerExitHandler implementation
	
	public void OnPointerExit (PointerEventData data)
	{
		if (containerImage == null)
			return;
		
		containerImage.color = normalColor;
	}
	
	#endregion 
	
	private Sprite GetDropSprite (PointerEventData data)
	{
		var originalObj = data.pointerDrag;
		if (originalObj == null)
			return null;
		
		var srcImage = originalObj.GetComponent<Image> ();
		if (srcImage == null)
			return null;
		
		return srcImage.sprite;
	}
	
}
