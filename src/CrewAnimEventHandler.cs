/*
 * Gives animation events a method that plays the crew-appear sound effect.
 */
using UnityEngine;

public class CrewAnimEventHandler : MonoBehaviour
{
	public CrewAnimEventHandler()
	{
	}

	public void PlayTeleportSound()
	{
		AudioManager.current.play_sfx("ui/sfx_ui_gacha_crew_appear", false);
	}
}
