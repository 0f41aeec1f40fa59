using System;
using UnityEngine;

/// <summary>
/// Fields filled in the editor supply the labels, gradients and fade group used to show popup text.
/// </summary>
public class PopupTextUnityScript : MonoBehaviour
{
	/* The following will be linked to UI for display */
	//Main text
	public UnityEngine.UI.Text popupMainLabel;
	//Extra text
	public UnityEngine.UI.Text popupExtraLabel;
	//The gradient to be applied to the main text
	public UnityEngine.UI.Extensions.Gradient popupMainLabelGradient;
	//The gradient to be applied to the extra text
	public UnityEngine.UI.Extensions.Gradient popupExtraLabelGradient;
	public CanvasGroup popupCanvasGroup;

	/// <summary>
	/// A pre-set object of the prefab: where the label drifts to (Combat2.PopupTextMove). It must be
	/// serialized for the prefab to keep it; nothing assigns it from code.
	/// </summary>
	/* Pre-set objects */
	public GameObject tweenTargetPosition;
}
