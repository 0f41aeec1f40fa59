using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts a number shown in a Text from one value to another, written as "{0:n0}". It sits on a
/// holder object of its own, not on the Text's object.
/// </summary>
public class TextFieldValueTween : MonoBehaviour
{
	private Text textField;
	private int fromValue;
	private int toValue;
	private float duration;
	private float elapsed;
	private bool isRunning = false;

	/// <summary>
	/// A new call replaces the running count.
	/// </summary>
	public void SetValueTo(Text textField, GameObject tweenHolder, int fromValue, int toValue, float duration)
	{
		this.textField = textField;
		this.fromValue = fromValue;
		this.toValue = toValue;
		this.duration = duration;
		this.elapsed = 0;
		this.isRunning = true;
		if (duration <= 0)
		{
			Finish();
		}
	}

	void Update()
	{
		if (!isRunning) return;
		if (textField == null)
		{
			isRunning = false;
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed >= duration)
		{
			Finish();
			return;
		}
		int value = Mathf.RoundToInt(Mathf.Lerp(fromValue, toValue, elapsed / duration));
		textField.text = string.Format("{0:n0}", value);
	}

	private void Finish()
	{
		isRunning = false;
		if (textField != null)
		{
			textField.text = string.Format("{0:n0}", toValue);
		}
	}
}
