using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the battle's damage-info panel (Combat2.allDamageInfoArray): the icon and name of the
/// attack, the damage figure and an extra line (hit, glancing, critical...). Combat2 fills it.
/// </summary>
public class DamageInfoUnityUIScript : MonoBehaviour
{
	public RawImage iconTextureSprite;
	public Text nameLabel;
	public Text damageLabel;
	public Text extraInfoLabel;
}
