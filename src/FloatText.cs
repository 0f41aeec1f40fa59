/*
 * Colors a floating GUIText at Start and resets alpha to 1; OnComplete destroys the whole
 * GameObject, and FloatTextScale sets its font size.
 */
using System;
using UnityEngine;

public class FloatText : MonoBehaviour
{
	public float scroll;

	public float alpha;

	public Color color = new Color(1f, 1f, 1f, 1f);

	public float duration = 1.5f;

	public FloatText()
	{
	}

	private void FloatTextScale(int new_value)
	{
		base.GetComponent<GUIText>().fontSize = new_value;
	}

	private void OnComplete()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Start()
	{
		base.GetComponent<GUIText>().material.color = this.color;
		this.alpha = 1f;
	}
}
