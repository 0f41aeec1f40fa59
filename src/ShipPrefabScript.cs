/*
 * Per-ship model controller. Start records each turret's starting world rotation, resolves the
 * default firing direction and, one frame later, shows the intact model and hides the debris. In
 * combat, AnimateTurrets turns one kind of turret toward a target Y angle,
 * GetValidWeaponSpawnLocation picks the spawn points whose turret is close enough to that angle,
 * ResetTurrets puts the turrets back, and Explode swaps the model for debris and shatters the
 * FracturedObject. InitModel loads skin textures through Utils when the skin names differ from the
 * ship's defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ShipPrefabScript : MonoBehaviour {

	public enum ShipFiringDirection {
		Forward = 1,
		DiagonalLeft = 2,
        DiagonalRight = 3
    };
    public enum TurretType {
        PhysicalTurret = 1,
        EnergyTurret = 2    
    }


	/// <summary>
	/// Largest Y difference, in degrees, between a turret and a target that still counts as
	/// reachable; AnimateTurrets and GetValidWeaponSpawnLocation both use it.
	/// </summary>
	public const float MAX_TURRET_ROTATION_ANGLE = 95f;	//degree
	/// <summary>
	/// Seconds each turret tween in AnimateTurrets takes.
	/// </summary>
	public const float TURRET_ROTATION_TIME = 2f;

	public Vector3 shipCombatGridScale;
	public Vector3 shipMainMenuScale;

    //turrets
    public GameObject[] PhysicalTurrets;
    /// <summary>
    /// Filled in Start with one world Euler rotation per entry of PhysicalTurrets, matched by
    /// index; ResetTurrets reads it back.
    /// </summary>
    Vector3[] PhysicalTurretsOriginalRotation;

    public GameObject[] EnergyTurrets;
    Vector3[] EnergyTurretsOriginalRotation;

    public GameObject[] PhysicalWeaponSpawnLocation;
    public GameObject[] EnergyWeaponSpawnLocation;
    public GameObject[] ExplosiveWeaponSpawnLocation;

    public GameObject[] EngineHolderList;
	public GameObject[] HideOnExplodeArray;
	public GameObject[] ShowOnExplodeArray;

	public GameObject ShipShieldCollider;
	public GameObject ShipCollider;

	public float ExplosionForce = 2.5f;
	/// <summary>
	/// Holds a ShipFiringDirection value as an int; Start maps it to defaultFiringDirection.
	/// </summary>
	public int defaultFiringDirectionType = (int)ShipFiringDirection.Forward;
	public Vector3 defaultFiringDirection {get; private set;}

	public bool HasPhysicalTurrets {get; private set;}
	public bool HasEnergyTurrets {get; private set;}

	public int skinId;
	public Ship ship;

    public int id;
    public FracturedObject fractured;
    public bool isMecha;

    public Vector3 TurretDirectionForward {get; private set;}
	public Vector3 TurretDirectionDiagonalLeft {get; private set;}
	public Vector3 TurretDirectionDiagonalRight {get; private set;}

	// Use this for initialization
	void Start () {
		//set turret firing direction
		TurretDirectionForward = new Vector3(0, 0, 0);
		TurretDirectionDiagonalRight = new Vector3(0, 45, 0);
		// 315 degrees is the same heading as -45, so left and right mirror each other about
		// forward.
		TurretDirectionDiagonalLeft = new Vector3(0, 315, 0);

        //Retrieve Physical turret angle
        if (PhysicalTurrets != null
            && PhysicalTurrets.Length > 0)
        {
            PhysicalTurretsOriginalRotation = new Vector3[PhysicalTurrets.Length];

            for (int count = 0; count < PhysicalTurrets.Length; count++)
            {
                // World angles, not local ones, are saved here, and ResetTurrets writes them back
                // as world angles.
                PhysicalTurretsOriginalRotation[count] = PhysicalTurrets[count].transform.eulerAngles;
            }
            HasPhysicalTurrets = true;
        }
        else
        {
            HasPhysicalTurrets = false;
        }

        //Retrieve Energy turret angle
        if (EnergyTurrets != null
            && EnergyTurrets.Length > 0)
        {
            EnergyTurretsOriginalRotation = new Vector3[EnergyTurrets.Length];

            for (int count = 0; count < EnergyTurrets.Length; count++)
            {
                EnergyTurretsOriginalRotation[count] = EnergyTurrets[count].transform.eulerAngles;
            }
            HasEnergyTurrets = true;
        }
        else
        {
            HasEnergyTurrets = false;
        }

		// Any value other than 1 to 3 falls back to forward, the same as Forward itself.
		switch ((ShipFiringDirection)defaultFiringDirectionType)
		{
		case ShipFiringDirection.Forward:
			defaultFiringDirection = TurretDirectionForward;
			break;
		case ShipFiringDirection.DiagonalLeft:
			defaultFiringDirection = TurretDirectionDiagonalLeft;
			break;
		case ShipFiringDirection.DiagonalRight:
			defaultFiringDirection = TurretDirectionDiagonalRight;
			break;
		default:
			defaultFiringDirection = TurretDirectionForward;
			break;
		}
        
		StartCoroutine (HideFracturedObject ());
	}

    public void InitModel()
    {
        if (fractured == null)
        {
            print("no fracture ");
            return;
        }

		// A skin id below 1, or one missing from ship.skinList, leaves the model untouched.
		if (skinId < 1)
		{
			return;
		}

		if (!ship.skinList.ContainsKey(skinId)){
			return;
		}

		ShipSkin skin = ship.skinList [skinId];

		// A texture is swapped only when both names are set and they differ, so a skin whose body
		// matches the default loads nothing.
		if (ship.textureBody != string.Empty && skin.body != string.Empty && ship.textureBody != skin.body)
		{
			StartCoroutine(Utils.GetShipTextureAssetBundle(skin.body, ship.textureBody, fractured));
		}
        else{
            print("no body");
        }

		if (ship.textureWeapon != string.Empty && skin.weapon != string.Empty && ship.textureWeapon != skin.weapon)
		{
			StartCoroutine(Utils.GetShipTextureAssetBundle(skin.weapon, ship.textureWeapon, fractured));
		}
        else{
            print("no weapon");
        }
    }

	IEnumerator HideFracturedObject()
	{
		// The swap happens one frame after Start: the debris in ShowOnExplodeArray is hidden and
		// the parts in HideOnExplodeArray are shown, the exact reverse of Explode.
		yield return null;
		
		if (ShowOnExplodeArray != null)
		{
			for (int count = 0; count < ShowOnExplodeArray.Length; count++)
			{
				if (ShowOnExplodeArray[count] != null)
				{
					ShowOnExplodeArray[count].SetActive(false);
				}
			}
		}
		
		if (HideOnExplodeArray != null)
		{
			for (int count = 0; count < HideOnExplodeArray.Length; count++)
			{
				if (HideOnExplodeArray[count] != null)
				{
					HideOnExplodeArray[count].SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Returns false when type matches neither turret kind or that array is null. Otherwise it
	/// returns whether at least one turret was sent a tween. In that case the turn sound is
	/// attempted even if no turret moved, and a failure there is only logged.
	/// </summary>
	public bool AnimateTurrets(TurretType type, Vector3 rotateTarget)
    {
        GameObject[] TurretArray = null;

        switch(type)
        {
            case TurretType.PhysicalTurret:
                TurretArray = PhysicalTurrets;
                break;
            case TurretType.EnergyTurret:
                TurretArray = EnergyTurrets;
                break;
        }

        //Invalid param
        if (TurretArray == null)
        {
            return false;
        }

        bool isAnyTurretRotated = false;

        float diff;
		float angle1, angle2;

        Hashtable hash = new Hashtable();
        hash.Add("rotation", rotateTarget);
        hash.Add("islocal", true);
        hash.Add("easeType", "linear");
        hash.Add("time", TURRET_ROTATION_TIME);

        for (int count = 0; count < TurretArray.Length; count++)
        {
            GameObject turret = TurretArray[count];

			if (turret == null)
			{
				continue;
			}

            angle1 = rotateTarget.y;
            angle2 = turret.transform.localEulerAngles.y;

            // Only an exact 0 is lifted to 360. A target of 0 against a turret at 315 becomes 360
            // against 315, a difference of 45, so the turret turns; a target of 45 against 315
            // gives 270, so it stays.
            if (angle1 == 0 && angle2 > 180)
                angle1 = 360;
            if (angle2 == 0 && angle1 > 180)
                angle2 = 360;

            diff = Mathf.Abs(angle2 - angle1);

            if (diff == 0)
            {
                continue;
            }

            // A turret already at the target is skipped, and one 95 or more degrees away is left
            // alone.
            if (diff < MAX_TURRET_ROTATION_ANGLE)
            {
                iTween.RotateTo(turret, hash);
                isAnyTurretRotated = true;
            }
        }

		try
		{
			AudioManager.current.play_sfx("sfx_turret_rotate1", false);
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.ToString());
		}


        return isAnyTurretRotated;
    }

	public void ResetTurrets()
	{
        // The arrays are filled only by Start, so calling this before Start does nothing.
        if (HasPhysicalTurrets && PhysicalTurretsOriginalRotation != null)
		{
			for (int count = 0; count < PhysicalTurrets.Length; count++)
			{
				GameObject turret = PhysicalTurrets[count];
				
				if (turret != null)
				{
					turret.transform.eulerAngles = PhysicalTurretsOriginalRotation[count];
				}
			}
		}

		if (HasEnergyTurrets && EnergyTurretsOriginalRotation != null)
		{
			for (int count = 0; count < EnergyTurrets.Length; count++)
			{
				GameObject turret = EnergyTurrets[count];
				
				if (turret != null)
				{
					turret.transform.eulerAngles = EnergyTurretsOriginalRotation[count];
				}
			}
		}
	}

	public void Explode()
	{
        int iIndex;

		//Hide ship model
		if (HideOnExplodeArray != null)
		{
			for (iIndex = 0; iIndex < HideOnExplodeArray.Length; iIndex++)
			{
				if (HideOnExplodeArray[iIndex] != null)
				{
					HideOnExplodeArray[iIndex].SetActive(false);
				}
			}
		}
		
		//Show debris
		if (ShowOnExplodeArray != null)
		{
			for (iIndex = 0; iIndex < ShowOnExplodeArray.Length; iIndex++)
			{
				if (ShowOnExplodeArray[iIndex] != null)
				{
					ShowOnExplodeArray[iIndex].SetActive(true);
				}
			}
		}

		FracturedObject fracturer = this.gameObject.GetComponentInChildren<FracturedObject>();
		// The blast point is picked at random on each call, within 0.3 units of the ship's
		// position.
		Vector3 explodePosition = this.gameObject.transform.position + UnityEngine.Random.insideUnitSphere * 0.3f;

		if (fracturer != null)
		{
			fracturer.Explode(explodePosition, ExplosionForce);
		}
	}

    /// <summary>
    /// Returns null when dmgType is none of the three handled types or its array is null; otherwise
    /// it returns a list that may be empty.
    /// </summary>
    public List<GameObject> GetValidWeaponSpawnLocation(Weapon.DamageType dmgType, Vector3 rotateTarget)
    {
        List<GameObject> list = null;
        GameObject[] array = null;
        
        switch (dmgType)
        {
            case Weapon.DamageType.Physical:
                array = PhysicalWeaponSpawnLocation;
                break;
            case Weapon.DamageType.Energy:
                array = EnergyWeaponSpawnLocation;
                break;
            case Weapon.DamageType.Explosive:
                array = ExplosiveWeaponSpawnLocation;
                break;
        }

        if (array != null)
        {
            list = new List<GameObject>();

            float angle1, angle2, diff;

            for (int count = 0; count < array.Length; count++)
            {
                //Invalid Spawn Location
                if (array[count] == null)
                {
                    continue;
                }

                //Invalid weapon spawn location
				if (array[count].transform.parent.gameObject == null)
                {
                    continue;
                }

                // Explosive spawn points are taken whatever their angle.
                if (dmgType == Weapon.DamageType.Explosive)
                {
                    list.Add(array[count]);
                }
                else
                {
                    // Non-explosive spawn points are judged by their parent's local Y angle, not
                    // their own.
                    angle1 = rotateTarget.y;
					angle2 = array[count].transform.parent.gameObject.transform.localEulerAngles.y;

                    if (angle1 == 0 && angle2 > 180)
                        angle1 = 360;
                    if (angle2 == 0 && angle1 > 180)
                        angle2 = 360;

                    diff = Mathf.Abs(angle2 - angle1);

                    // A difference of exactly 95 is still accepted here, while AnimateTurrets only
                    // turns turrets that are less than 95 away.
                    if (diff > MAX_TURRET_ROTATION_ANGLE)
                    {
                        continue;
                    }

                    list.Add(array[count]);
                }
            }
        }

        return list;
    }

	/// <summary>
	/// Turns the hull collider object on or off; a missing one is ignored.
	/// </summary>
	public void SetShipCollider(bool flg)
	{
        if (ShipCollider != null)
		{
			ShipCollider.SetActive(flg);
		}
	}

	public void SetShipShieldCollider(bool flg)
	{
		if (ShipShieldCollider != null)
		{
			ShipShieldCollider.SetActive(flg);
		}
	}
}
