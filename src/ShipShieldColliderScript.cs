using UnityEngine;

/// <summary>
/// The shield bubble of a ship (on the FX/Shield prefab). Like ShipColliderScript for the hull, it
/// sets off a projectile aimed at parentShip, but only one that does not ignore shields: those fly
/// on to the hull. The ship itself is not shaken, as the shield takes the blow.
/// </summary>
public class ShipShieldColliderScript : MonoBehaviour {

	public ShipCombat parentShip;

	void OnTriggerEnter(Collider other)
	{
		ProjectilePrefabScript projectileScript = other.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript == null || projectileScript.ignoreShield)
			return;

		if (projectileScript.IsTargetingSpecificShip
		    && (projectileScript.targetShip == null || projectileScript.targetShip != parentShip))
			return;

		projectileScript.TriggerExplosion();
	}
}
