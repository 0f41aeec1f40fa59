/*
 * Holds the text, icon, button, node and state flags of one resource node marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceNodeMarker : CombinedExploreMarker
{
	public Text				timerText;
	public RawImage			icon;
	public Button			nodeButton;
	public ResourceNode		resourceNode;

	public bool        		isUnlockedByPlayer;
	public bool				isReadyForCollection;
	public bool				isReadyForInvasion;
}
