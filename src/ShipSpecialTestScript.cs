using UnityEngine;
using System.Collections;

using System.Collections.Generic;

/// <summary>
/// Special test script.
/// To test for special
/// </summary>
public class ShipSpecialTestScript : ShipCameraTestScript 
{
	#region Public Variables
	public GameObject projectileSpawn;
	public GameObject projectile;
	public GameObject projectileOnShoot;
	public float projectileOnShootDelay;
	public float projectileFiringDelay;

	public float projectileTime = 2f;
	#endregion

	#region Monobehaviour Functions
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	void OnGUI()
	{
		// Each press restarts the camera and queues another special shot; earlier coroutines are
		// not stopped.
		if(GUI.Button(new Rect(10f, 70f, 100f, 30f), "Play"))
		{
			StartCamera();
		}
	}

	/// <summary>
	/// Starts the camera.
	/// </summary>
	protected override void StartCamera()
	{
		base.StartCamera();

		//-------------------------------------
		GameObject ship = GameObject.Find("Ship");

		if(ship == null)
		{
			return;
		}

		iTween.Stop(ship);

		//-------------------------------------
		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();

		if(shipScript == null)
		{
			return;
		}

		//------------------------------------
		StartCoroutine(GenerateSpecialFire(1, this.projectileTime, 0f));
	}
	#endregion

	#region Special fire
	/// <summary>
	/// Generates the special fire.
	/// </summary>
	/// <returns>The special fire.</returns>
	/// <param name="totalShot">Total shot.</param>
	/// <param name="travelTime">Travel time.</param>
	/// <param name="delayBetweenShots">Delay between shots.</param>
	IEnumerator GenerateSpecialFire(int totalShot, float travelTime, float delayBetweenShots)
	{
		//-------------------------------------
		GameObject ship = GameObject.Find("Ship");
		
		if(ship == null)
		{
			yield break;
		}
		
		//---------------------------------
		ShipPrefabScript script = ship.GetComponentInChildren<ShipPrefabScript>();
		
		if(script == null)
		{
			yield break;
		}
		
		//---------------------------------
		//prepare projectiles
		if(projectileSpawn == null)
		{
			yield break;
		}
		
		//-------------------------------
		float elapsedTime = 0f;
		float delay = 0f;
		
		//wait for X seconds before Y
		while(elapsedTime < this.projectileOnShootDelay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		elapsedTime = 0f;

		//------------------------------
		//generate projectile
		GameObject spawn = projectileSpawn;
		
		// spawn is projectileSpawn, checked for null above, so every shot comes from the same
		// point.
		for (int i = 0; i < totalShot; i++)
		{
			elapsedTime = 0f;
			
			//get spawn location  
			GameObject prefabOnShoot = null;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			
			if(projectileOnShoot != null)
			{
				prefabOnShoot = Instantiate (projectileOnShoot, spawn.transform.position, spawn.transform.rotation) as GameObject;
				prefabOnShoot.SetActive(true);	
				
				Destroy(prefabOnShoot, 5f);
			}
			
			if(projectile != null)
			{
				//generate projectile
				prefabWeapon = Instantiate (projectile, spawn.transform.position, spawn.transform.rotation) as GameObject;
				
				tweenArgs = new Hashtable();
				tweenArgs.Add ("easeType", "linear");  //linear, easeInOutQuad
				tweenArgs.Add ("time", travelTime);
				// The tween waits projectileFiringDelay before moving, so the projectile sits at
				// the spawn point during that time while its 5 second lifetime is already
				// counting.
				tweenArgs.Add ("delay", projectileFiringDelay);//firing delay for synch on charging animation
				tweenArgs.Add ("position", spawn.transform.position + (spawn.transform.forward * 10f ));
				tweenArgs.Add ("orientToPath", true); 

				iTween.MoveTo(prefabWeapon, tweenArgs);
				prefabWeapon.SetActive(true);	
				
				// If projectileFiringDelay plus travelTime exceeds 5 seconds, the projectile is
				// destroyed before it arrives.
				Destroy(prefabWeapon, 5f);
			}
			
			//------------------------------------
			//only wait for the next shot if there is more than 1 shot
			if(totalShot > 1)
			{
				//wait for delay per shot
				delay = delayBetweenShots;
				
				if(delay > 0f && i < (totalShot - 1))
				{
					while(elapsedTime < delay)
					{
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}    
	}
	#endregion
}
