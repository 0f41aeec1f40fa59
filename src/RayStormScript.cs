/*
 * Plays a ray-storm attack. StartSpin spins parentShip with an accelerating ease and starts
 * GenerateRayStormFire. That coroutine waits FireDelay seconds, then fires totalShot volleys, and
 * in each volley every firing position in turn gets a muzzle effect and a laser effect. Both
 * effects come from CombatUIUtil.current and are parented to the firing position, so they follow
 * the spinning ship.
 */
using UnityEngine;
using System.Collections;

public class RayStormScript : MonoBehaviour {

	public GameObject parentShip;
	public GameObject[] firingPositions;

	public float spinDuration;
	public float numOfRevolution = 2f;
	public float projectileTravelTime = 2f;
	public float FireDelay;

	public float totalShot;
	public float projectileFiringDelay;
	public float delayBetweenShots;
	public float delayBetweenTurrets;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void StartSpin()
	{
		if (parentShip == null)
		{
			return;
		}

		iTween.Stop (parentShip);

		// World rotation is zeroed so each spin starts from the same heading, after iTween.Stop
		// has cancelled any spin still running.
		parentShip.transform.rotation = Quaternion.identity;

		Vector3 rotationTarget = new Vector3 (0f, numOfRevolution, 0);

		Hashtable hash = new Hashtable ();
		hash.Add ("amount", rotationTarget);
		hash.Add ("easeType", "easeInCubic");
		hash.Add ("time", spinDuration);
		iTween.RotateBy (parentShip, hash);

		StartCoroutine (GenerateRayStormFire ());
	}

	IEnumerator GenerateRayStormFire()
	{
		if (parentShip == null)
		{
			yield break;
		}

		float elapsedTime = 0f;
		float delay = 0;

		// Waits are counted frame by frame from Time.deltaTime, so a delay of 0 or less never
		// yields, and a wait can overrun by up to one frame.
		while (elapsedTime < FireDelay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		elapsedTime = 0f;

		if (firingPositions == null || firingPositions.Length == 0)
		{
			yield break;
		}

		for (int i = 0; i < totalShot; i++)
		{
			elapsedTime = 0f;

			GameObject prefabOnShoot = null;
			GameObject prefabWeapon = null;

			for (int j = 0; j < firingPositions.Length; j++)
			{
				float elapsedTimeTurret = 0f;
				// This wait runs before every turret, the first one included, so with 2 positions
				// and delayBetweenTurrets 0.1 a volley takes about 0.2 s.
				while (elapsedTimeTurret < delayBetweenTurrets)
				{
					elapsedTimeTurret += Time.deltaTime;
					yield return null;
				}

				GameObject spawn = firingPositions[j];
				if (spawn == null)
				{
					continue;
				}
                prefabOnShoot = CombatUIUtil.current.GetFxObject("fx_RaystormLaserFire", spawn.transform.position, spawn.transform.rotation, 3f);
				prefabOnShoot.transform.SetParent (spawn.transform);
				prefabOnShoot.SetActive (true);

                prefabWeapon = CombatUIUtil.current.GetFxObject("fx_RaystormLaser", spawn.transform.position, spawn.transform.rotation, 3f);

                prefabWeapon.transform.SetParent (spawn.transform);
				prefabWeapon.SetActive (true);
			}

			if (totalShot > 1)
			{
				delay = delayBetweenShots;
				// No wait follows the last volley: with totalShot 3 the gap is applied only after
				// volleys 0 and 1.
				if (delay > 0 && i < (totalShot -1))
				{
					while (elapsedTime < delay)
					{
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}
	}
}
