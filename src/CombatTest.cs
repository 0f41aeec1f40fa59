/*
 * Test driver for combat projectiles, kept as a single instance that persists across scene loads;
 * FireMissile animates a missile from source toward target with iTween.
 */
using UnityEngine;

public class CombatTest : MonoBehaviour {

	public static CombatTest current;
	public GameObject particle_laser;
	public GameObject particle_missile_parent;
	public GameObject particle_missile_child;
	public GameObject source;
	public GameObject target;

	/// <summary>
	/// A second copy destroys itself, so current keeps pointing at the first instance that woke.
	/// </summary>
	void Awake() {
		if (current != null && current != this) {
			GameObject.Destroy(this.gameObject);
		} else {
			GameObject.DontDestroyOnLoad (this.gameObject);
			current = this;
		}
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Fire()
	{
	}

	public void FireMissile()
	{
		// With no arguments iTween.Stop halts every running iTween tween, including the arc of a
		// previous missile, before the new one starts.
		iTween.Stop ();
		particle_missile_parent.transform.position = source.transform.position;
		float bouncePower = 3;
		float timeToTarget = 2;

		// The child rises 3 units over the first 0.5 s and falls 3 units over the remaining 1.5 s,
		// netting zero, while the parent slides along x for the full 2 s, which together draw an
		// arc.
		iTween.MoveBy(particle_missile_child, iTween.Hash( "y", bouncePower, "time", timeToTarget/4, "easeType",
			iTween.EaseType.easeOutQuad ));
		iTween.MoveBy(particle_missile_child, iTween.Hash( "y", -bouncePower, "time", timeToTarget*3/4,
			"delay", timeToTarget*1/4, "easeType", iTween.EaseType.easeInQuad ));

		iTween.MoveTo (particle_missile_parent, iTween.Hash( "x", target.transform.position.x, "time", timeToTarget,
			"delay", 0, "easetype", iTween.EaseType.easeInCubic, "looptype", iTween.LoopType.none));
	}
}
