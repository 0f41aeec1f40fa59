/*
 * Reacts to projectiles entering this ship's trigger. A projectile aimed at a particular ship
 * explodes here only when that ship is parentShip, while an untargeted projectile explodes on any
 * ship. Each hit also shakes this collider's parent.
 */
using UnityEngine;

public class ShipColliderScript : MonoBehaviour {

	public ShipCombat parentShip;

	void OnTriggerEnter(Collider other)
	{
        ProjectilePrefabScript projectileScript = other.GetComponentInChildren<ProjectilePrefabScript>();

		if (projectileScript != null)
		{
			if (projectileScript.IsTargetingSpecificShip)
			{
				if (projectileScript.targetShip == null
				    || projectileScript.targetShip != parentShip)
				{
					return;
				}
			}

			projectileScript.TriggerExplosion();

            if (transform.parent != null && transform.parent.gameObject != null)
            {
                // The shake uses local rotation on the parent object, lasts 0.5 s and is strongest
                // around Z.
                iTween.ShakeRotation(transform.parent.gameObject, iTween.Hash(new object[]
                    {
                        "amount", new Vector3(0.5f, 0.5f, 1.5f),
                        "islocal", true,
                        "time", 0.5f
                    }));
            }
		}
	}
}
