/*
 * Forwards a click on this object to the gacha controller's continue step.
 */
using UnityEngine;

public class GachaContinueClick : MonoBehaviour
{
	public GachaContinueClick()
	{
	}

	private void OnClick()
	{
		GachaController.current.GachaResultsContinue();
	}
}
