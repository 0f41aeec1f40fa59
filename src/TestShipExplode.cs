using UnityEngine;

/// <summary>
/// Test ship explode.
/// for testing purposed only.
/// 
/// </summary>
public class TestShipExplode : MonoBehaviour 
{
	#region public Variables
	public GameObject ship;		///ship game object
	#endregion

	#region Monobehaviour Functions
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyUp(KeyCode.D))
		{
			ExplodeShip();
		}

		if(Input.GetKeyUp(KeyCode.R))
		{
			RotateTurret();
		}
	}
	#endregion

	#region Explode Functions
	/// <summary>
	/// Explodes the ship.
	/// </summary>
	void ExplodeShip()
	{
		if(ship == null)
		{
			return;
		}

		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();

		if(shipScript == null)
		{
			return;
		}

		// The ship script runs its own explosion first, then a separate death effect is spawned at
		// the ship's pose.
		shipScript.Explode();

		GameObject explode = Instantiate (Resources.Load("FX/Explosions/Death_Explosion"), ship.transform.position, ship.transform.rotation) as GameObject;
		
		explode.SetActive(true);
	}

	/// <summary>
	/// Rotates the turret.
	/// </summary>
	void RotateTurret()
	{
		if(ship == null)
		{
			return;
		}
		
		ShipPrefabScript shipScript = ship.GetComponentInChildren<ShipPrefabScript>();
		
		if(shipScript == null)
		{
			return;
		}

		// Turrets are only turned when the ship has physical turrets; energy turrets alone do not
		// trigger it.
		if(shipScript.HasPhysicalTurrets)
		{
			shipScript.ResetTurrets();
			shipScript.AnimateTurrets(ShipPrefabScript.TurretType.PhysicalTurret, shipScript.TurretDirectionDiagonalLeft);
			shipScript.AnimateTurrets(ShipPrefabScript.TurretType.EnergyTurret, shipScript.TurretDirectionDiagonalLeft);
		}
	}
	#endregion
}
