using UnityEngine;
using System.Collections;

using System.Collections.Generic;

/// <summary>
/// Special turret test script.
/// use to test for only turret
/// </summary>
public class ShipSpecialTurretTestScript : ShipCameraTestScript 
{
	#region Public Variables
	public GameObject projectile;
	public GameObject projectileOnShoot;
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

		//------------------------------
		GameObject ship = GameObject.Find("Ship");
		
		if(ship == null)
		{
			return;
		}
		
		//stop all previous animation
		iTween.Stop(ship);
		
		//---------------------------------
		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();
		
		if(shipScript == null)
		{
			return;
		}
		
		// Turrets are reset before turning so both turret types start from the same pose toward
		// the diagonal right.
		shipScript.ResetTurrets();
		shipScript.AnimateTurrets(ShipPrefabScript.TurretType.PhysicalTurret, shipScript.TurretDirectionDiagonalRight);
		shipScript.AnimateTurrets(ShipPrefabScript.TurretType.EnergyTurret, shipScript.TurretDirectionDiagonalRight);
		
		//-----------------------------------
		StopAllCoroutines();
		
		//-----------------------------------
		//fire at the specificed direction
		StartCoroutine(GenerateSpecialCannonFire(Weapon.DamageType.Physical, 
		                                         shipScript.TurretDirectionDiagonalRight, 
		                                         1, 
		                                         this.projectileTime, 
		                                         0f,
		                                         0f));
	}
	#endregion

	#region Special cannon Fire
	/// <summary>
	/// Generates the special cannon fire.
	/// </summary>
	/// <returns>The special cannon fire.</returns>
	/// <param name="type">Type.</param>
	/// <param name="rotateTarget">Rotate target.</param>
	/// <param name="totalShot">Total shot.</param>
	/// <param name="travelTime">Travel time.</param>
	/// <param name="delayBetweenShots">Delay between shots.</param>
	/// <param name="delayBetweenTurrets">Delay between turrets.</param>
	IEnumerator GenerateSpecialCannonFire(Weapon.DamageType type,
	                                      Vector3 rotateTarget,
	                                      int totalShot, 
	                                      float travelTime, 
	                                      float delayBetweenShots,
	                                      float delayBetweenTurrets)
	{
		//-------------------------------------
		//get ship
		GameObject ship = GameObject.Find("Ship");
		
		if(ship == null)
		{
			yield break;
		}
		
		//get ship script
		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();
		
		if(shipScript == null)
		{
			yield break;
		}
		
		//---------------------------------
		//wait for X seconds before Y
		float elapsedTime = 0f;
		float delay = 0f;
		
		// A fixed 2 second wait lets the turrets finish turning before shots spawn.
		while(elapsedTime < 2f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		elapsedTime = 0f;
			
		//-----------------------------------
		//get spawn location                
		List<GameObject> spawnList = shipScript.GetValidWeaponSpawnLocation(type, rotateTarget);
		
		//---------------------------------
		//generate cannon fire
		if(spawnList == null || spawnList.Count == 0)
		{
			yield break;
		}
		
		//---------------------------------
		for (int i = 0; i < totalShot; i++)
		{
			//reset timer
			elapsedTime = 0f;
			
			//get spawn location  
			GameObject prefabOnShoot = null;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			
			for(int j = 0; j < spawnList.Count; j++)
			{
				//---------------------------------
				//wait for X before going to delay seconds before next spawn location of the same cannon
				float elapsedTimeTurret = 0f;
				
				// This wait comes before every spawn point, the first included, so a nonzero delay
				// staggers each turret one after another.
				while(elapsedTimeTurret < delayBetweenTurrets)
				{
					elapsedTimeTurret += Time.deltaTime;
					yield return null;
				}
				
				GameObject spawn = spawnList[j];
				
				if(spawn == null)
				{
					continue;
				}
				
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
					// Each projectile holds still for projectileFiringDelay before moving, and its
					// 5 second lifetime starts at spawn.
					tweenArgs.Add ("delay", projectileFiringDelay);//firing delay for synch on charging animation
					tweenArgs.Add ("position", spawn.transform.position + (spawn.transform.forward * 10f ));
					tweenArgs.Add ("orientToPath", true); 

					iTween.MoveTo(prefabWeapon, tweenArgs);
					prefabWeapon.SetActive(true);	
					
					Destroy(prefabWeapon, 5f);
				}
			}
			
			//------------------------------------
			//only wait for the next shot if there is more than 1 shot
			if(totalShot > 1)
			{
				//wait for delay per shot
				delay = delayBetweenShots;
				
				// The wait between volleys is skipped after the last volley and whenever the delay
				// is zero or less.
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
