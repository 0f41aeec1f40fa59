/*
 * ResetProjectile readies the projectile for reuse by clearing the collision flag and target and
 * re-showing its parts. TriggerExplosion then runs at most once: it hides those parts, stops
 * movement and plays optional visual and sound effects.
 */
using UnityEngine;


public class ProjectilePrefabScript : MonoBehaviour {
    
    public bool hasCollided;
    public bool ignoreShield;
    public GameObject[] hideOnCollideArray;
    public GameObject movingGameObject;
    public ShipCombat targetShip;
    public bool IsTargetingSpecificShip;
    public string fxExplosionName = string.Empty;
    public string sfxExplosionName = string.Empty;
    
    public void ResetProjectile () {
        hasCollided = false;
        targetShip = null;
        if (hideOnCollideArray != null) {
            for (int i = 0; i < hideOnCollideArray.Length; ++i) {
                // Null entries are skipped in both loops.
                if (hideOnCollideArray[i] == null) {
                    continue;
                }
                hideOnCollideArray[i].SetActive(true);
            }
        }
    }
    
    public void TriggerExplosion () {
        // This guard makes repeated hits harmless; only ResetProjectile re-arms it.
        if(hasCollided == true)
            return;
        hasCollided = true;

        if (hideOnCollideArray != null) {
            for (int i = 0; i < hideOnCollideArray.Length; ++i) {
                if (hideOnCollideArray[i] == null) {
                    continue;
                }
                hideOnCollideArray[i].SetActive(false);
            }
        }

        if (movingGameObject != null) {
            // Stops any iTween motion on the moving object so it does not keep travelling after
            // impact.
            iTween.Stop(movingGameObject);
        }
        
        if (fxExplosionName != null && fxExplosionName != string.Empty) {
            // A failed effect lookup is logged and swallowed so the explosion sound still plays.
            try {
                GameObject fx = CombatUIUtil.current.GetFxObject(fxExplosionName, gameObject.transform.position, gameObject.transform.rotation, 3.0f);
                fx.SetActive(true);
            }
            catch (System.Exception exception) {
                Debug.LogWarning("Unable to Instantiate " + fxExplosionName);
                Debug.LogError(exception.ToString());
            }
        }

        if (sfxExplosionName != null && sfxExplosionName != string.Empty) {
            AudioManager.current.play_sfx(sfxExplosionName, false);
        }
    }
}
