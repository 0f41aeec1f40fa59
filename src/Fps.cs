/*
 * Shows an FPS label at a fixed screen spot, refreshed by a looping Start coroutine, or Pause
 * whenever time scale isn't 1.
 */
using System.Collections;
using UnityEngine;

public class Fps : MonoBehaviour
{
	private float count;

	private string label = string.Empty;

	public Fps()
	{
	}

	private void OnGUI()
	{
		GUI.Label(new Rect(5f, 40f, 100f, 25f), this.label);
	}

	private IEnumerator Start()
	{
		GUI.depth = 2;
		while (true)
		{
			if (Time.timeScale == 1f)
			{
				yield return new WaitForSeconds(0.1f);
				// Single-frame estimate from the last delta: a 0.02 s delta gives 50.
				this.count = 1f / Time.deltaTime;
				this.label = string.Concat("FPS :", Mathf.Round(this.count));
			}
			else
			{
				this.label = "Pause";
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}
