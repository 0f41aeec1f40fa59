using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One ship column of the target panel: its class icon and ship picture, set by
/// CombinedExploreController.SelectMarker.
/// </summary>
public class CombinedExploreShipIcon : MonoBehaviour
{
	public Image		shipClassIcon;
	public RawImage		shipSpriteImage;
}
