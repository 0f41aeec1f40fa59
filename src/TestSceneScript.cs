/*
 * Fires a red laser effect about once per second: Update accumulates frame time, and
 * ShootProjectile spawns the effect at the world origin with this object's rotation, tweens it
 * forward and destroys it after two seconds.
 */
using UnityEngine;
using System.Collections;

public class TestSceneScript : MonoBehaviour 
{
	#region Private Variables
	private float elapsedTime = 0f;
	#endregion

	#region Monobehaviour Functions
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Time past the one-second mark is dropped, because the reset below sets the timer to zero
		// instead of subtracting one.
		elapsedTime += Time.deltaTime;

		if(elapsedTime >= 1f)
		{
			ShootProjectile();

			elapsedTime = 0f;
		}
	}
	
	#endregion

	#region Laser Cannon
	/// <summary>
	/// Shoots the projectile.
	/// </summary>
	void ShootProjectile()
	{
		string prefabWeaponName = "FX/fx_SingleRedLaser";

		float distance = 15f;
		// 15 * 0.2 gives 3 seconds; distance sets only this time, while the tween target is a
		// fixed 10 units forward.
		float travelTime = distance * 0.2f;

		GameObject prefabWeapon = Instantiate (Resources.Load(prefabWeaponName), new Vector3(0f, 0f, 0f), this.gameObject.transform.rotation) as GameObject;

		prefabWeapon.SetActive(true);
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add ("easeType", "linear");
		tweenArgs.Add ("time", travelTime);
		tweenArgs.Add ("orientToPath", true);
		tweenArgs.Add ("position", prefabWeapon.transform.position + (prefabWeapon.transform.forward * 10f));
				
		iTween.MoveTo(prefabWeapon, tweenArgs);
		
		Destroy(prefabWeapon, 2f);
	}
	#endregion
}
