/*
 * Drives a ram attack. StartRam tweens parentShip toward targetPosition with an accelerating ease.
 * The first trigger contact with targetShip's ShipColliderScript knocks both ships apart, shakes
 * the target and plays three explosion effects 0.2 s apart at this object's position.
 */
using UnityEngine;
using System.Collections;

public class ShipRammingScript : MonoBehaviour {

	public GameObject parentShip;
	public GameObject targetShip;
	public Vector3 targetPosition;
	public float duration = 1.5f;
	public float delay;
	public string fxExplosionName;
	public string sfxExplosionName;

	private bool hasCollided;

    private void OnTriggerEnter(Collider other)
    {
        ShipColliderScript hitTarget = other.GetComponentInChildren<ShipColliderScript>();

        // Hits are matched by comparing ShipColliderScript components, so touching any other ship
        // or collider does nothing.
        ShipColliderScript targetedShip = targetShip.GetComponentInChildren<ShipColliderScript>();

        //Check if has already collided to prevent collider from being triggered multiple time
        if (!hasCollided && hitTarget != null && targetedShip != null && hitTarget == targetedShip) {
            // Nothing in this class clears the flag, so each instance reacts to a ram only once.
            hasCollided = true;

            //This my bounce backoff slightly
            Hashtable hashImpactBounceBack = new Hashtable ();
            hashImpactBounceBack.Add ("easeType", "easeOutCubic");
            hashImpactBounceBack.Add ("position", parentShip.transform.position - (parentShip.transform.forward * 0.8f));
            hashImpactBounceBack.Add ("time", 0.5f);
            // Stopping parentShip's tweens cancels the ram move still in progress before the
            // bounce starts.
            iTween.Stop (parentShip);
            iTween.MoveTo (parentShip, hashImpactBounceBack);
			
            //targetShip bounce backward cause ramming damage
            Hashtable hashRammedBack = new Hashtable ();
            hashRammedBack.Add ("easeType", "easeOutCubic");
            // The target is pushed 0.5 units along the rammer's forward direction, while the
            // rammer backs off 0.8 units.
            hashRammedBack.Add ("position", targetShip.transform.position + (parentShip.transform.forward * 0.5f));
            hashRammedBack.Add ("time", 0.5f);
            iTween.MoveTo (targetShip, hashRammedBack);
			
            iTween.ShakeRotation (targetShip, iTween.Hash (new object[] {
                "amount", new Vector3(0f, 5f, 10.5f),
                "islocal", true,
                "time", 0.5f
            }));			
			
            StartCoroutine (ramExplosions ());
        }

    }

	public void StartRam()
	{
		iTween.Stop (parentShip);

		Hashtable hash = new Hashtable ();
		hash.Add ("easeType", "easeInCubic");
		hash.Add ("position", targetPosition);
		hash.Add ("time", duration);
		hash.Add ("delay", delay);
		iTween.MoveTo (parentShip, hash);
	}

	IEnumerator ramExplosions()
	{
		// An empty effect name skips both the explosions and the sounds; a sound plays with each
		// effect only when its own name is set.
		if (fxExplosionName != string.Empty)
		{
			for (int i = 0; i < 3; i++)
			{
				GameObject explosion = CombatUIUtil.current.GetFxObject(this.fxExplosionName, gameObject.transform.position, gameObject.transform.rotation, 3f);
				explosion.SetActive (true);

				if (sfxExplosionName != string.Empty)
				{
					AudioManager.current.play_sfx(this.sfxExplosionName, false);
				}

				float elapsedTime = 0f;
				while (elapsedTime < 0.2f)
				{
					elapsedTime += Time.deltaTime;
					yield return null;
				}
			}
		}
	}
}
