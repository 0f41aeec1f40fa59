/*
 * Holds references to a mecha model's weapon and trail objects, which MechaSpecialScript toggles,
 * plus thruster holders and a cutscene rotation offset.
 */
using UnityEngine;

public class MechaPrefabScript : MonoBehaviour
{
	public GameObject[] RangedWeapons;
	public GameObject[] MeleeWeapons;
	public GameObject[] WeaponTrails;
	public GameObject[] AllThrusters;

	public GameObject AllThrustersHolder;
	public GameObject UpperThrustersHolder;
	public GameObject LowerThrustersHolder;

	public Vector3 CutsceneRotationOffset;
}
