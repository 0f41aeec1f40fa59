using UnityEngine;
using System.Collections;

/// <summary>
/// A ships that will only be shown without the need to run it through the whole battle sequence.  This script will only let the specific ship be shown, whether if it is just appearing or passing by.
/// </summary>
public class ShipFighterScript : MonoBehaviour 
{
	#region Public Variables
	public GameObject ship;					///ship game object to start animation
	public float firingDelay = 0.9f;		///firing delay when to fire the projectile
	public float flightDuration = 5f;		///total flight duration for shipds
	public string pathName = string.Empty;	///path name
	#endregion

	#region Monobehaviour Functions
	// Use this for initialization
	void Start () 
	{
		// The flight and firing start once as soon as the object is enabled.
		StartFlight ();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	#endregion

	#region Cannon Fire Functions
	/// <summary>
	/// Starts the flight.
	/// </summary>
	public void StartFlight()
	{
		//-------------------------------------
		if(ship == null)
		{
			return;
		}

		//stop all previous animation
		iTween.Stop(ship);

		//-------------------------------------
		//determine file to use
		if(pathName == string.Empty)
		{
			return;
		}

		//------------------------------------
		//start ship animation
		//build a path, plot points 
		Vector3[] path = iTweenPath.GetPath (pathName);
		
		if(path == null)
		{
			return;
		}
		
		//set initial position
		ship.transform.position = path[0];        

		//tween along the path
		iTween.MoveTo (ship, iTween.Hash ("path", path, "time", flightDuration, "orientToPath", true, "looktime", 0.1f, "easetype", iTween.EaseType.easeInOutSine));

		//------------------------------------------
		//start cannon firing
		StartFiringCannon ();
	}

	//coroutine for generating cannon fire
	IEnumerator GenerateCannonFire()
	{
		//start cannon firing...
		//for smooth firing...firing animation sync with the ship animation

		//------------------------------
		//wait for X seconds before Y
		float elapsedTime = 0f;
		
		// Time is counted by frame deltas, so the first volley starts on the first frame at or
		// past firingDelay.
		while(elapsedTime < firingDelay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		//------------------------------
		//generate firing
		//verify objects
		if(ship == null)
		{
			yield break;
		}
		
		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();
		
		if(shipScript == null)
		{
			yield break;
		}
		
		//------------------------------------------------
		//generate cannon fire
		GameObject[] spawnList = shipScript.EnergyWeaponSpawnLocation;
		
		// Only the first six spawn points fire; a ship with fewer fires from all of them, and one
		// with none fires nothing but still waits between volleys.
		int maxFiringPosition = 6;
		int loopLimit = maxFiringPosition;
		
		// Eight volleys with 0.1 seconds between them span about 0.7 seconds, since no wait
		// follows the last volley.
		int totalShot = 8;
		float distance = 10f;
		// With distance 10 this is 1 second, so each projectile travels 10 units per second
		// whatever distance is set to.
		float travelTime = distance / 10f;
		float delayBetweenShots = 0.1f;
		
		string prefabWeaponName = "FX/fx_CannonProjectile3";
		string prefabSoundName = string.Empty;
		
		float delay = 0f;
		
		for (int i = 0; i < totalShot; i++)
		{
			//reset timer
			elapsedTime = 0f;
			
			//get spawn location  
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			
			loopLimit = Mathf.Min (spawnList.Length, maxFiringPosition);
			
			for(int a = 0; a < loopLimit; a++)
			{
				GameObject spawn = spawnList[a];
				
				if(spawn == null)
				{
					continue;
				}
				
				if(prefabWeaponName != string.Empty)
				{
					//generate weapon
					try
					{
						prefabWeapon = Instantiate (Resources.Load(prefabWeaponName), spawn.transform.position, spawn.transform.rotation) as GameObject;
					}
					catch(System.Exception e)
					{
						Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
						Debug.LogError(e.ToString());
						
						// Falls back to the plain cannon projectile so the volley still shows when
						// the first prefab cannot be created.
						prefabWeapon = Instantiate (Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
					}
					
					prefabWeapon.SetActive(true);
					
					tweenArgs = new Hashtable();
					tweenArgs.Add ("easeType", "linear");  //linear, easeInOutQuad
					tweenArgs.Add ("time", travelTime);
					tweenArgs.Add ("orientToPath", true);   
					tweenArgs.Add ("position", spawn.transform.position + (spawn.transform.forward * distance ));
					
					iTween.MoveTo(prefabWeapon, tweenArgs);
					
					ProjectilePrefabScript prefabScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
					
					if(prefabScript != null)
					{
						prefabScript.ResetProjectile();
						prefabScript.ignoreShield = true;
						prefabScript.movingGameObject = prefabWeapon;
					}
					
					// Projectiles are removed after 5 seconds, well after their 1 second flight
					// ends.
					Destroy(prefabWeapon, 5f);
				}
			}   
			
			//play sound
			if(prefabSoundName != string.Empty)
			{
				AudioManager.current.play_sfx(prefabSoundName, false);
			}
			
			//only wait for the next shot if there is more than 1 shot
			if(totalShot > 1)
			{
				//wait for delay per shot
				delay = delayBetweenShots;
				
				// No wait after the final volley, so the coroutine ends as soon as the last shots
				// spawn.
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

	/// <summary>
	/// Starts the generating cannon fire.
	/// </summary>
	public void StartFiringCannon()
	{
		// Stopping by name first keeps two volleys from overlapping when the flight is restarted;
		// this only works because the coroutine was started by its string name.
		StopCoroutine ("GenerateCannonFire");
		StartCoroutine ("GenerateCannonFire");
	}
	#endregion
}
