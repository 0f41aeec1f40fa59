/*
 * Plays a mecha's special melee attack on parentShip. StartAttack shows melee weapons and trails,
 * tweens the ship to targetPosition over duration after delay, and freezes the Special animation.
 * PlayAttackAnimation runs Special at 0.8 speed until about two thirds through, AddExplosions
 * spawns the hit effect at targetShip after half a second, and StopAttackAnimation restores the
 * animator and ranged weapons. Every step finds its Animator or MechaPrefabScript among
 * parentShip's children, so parentShip must be set.
 */
using UnityEngine;
using System.Collections;

public class MechaSpecialScript : MonoBehaviour
{
	public GameObject parentShip;
	public GameObject targetShip;
	public Vector3 targetPosition;

	public float duration = 1.5f;
	public float delay;
	
	public string fxExplosionName;
	public string sfxExplosionName;

	public void StopAttackAnimation ()
	{
		Animator anim = parentShip.GetComponentInChildren<Animator> ();
		if(anim!=null){
			anim.SetBool("isSpecial", false);
			anim.speed = 1;
		}

		ShowMeleeWeapons(false);
		ShowWeaponTrails(false);
	}
	
	public void StartAttack(){

		// Clears any tween already running on the ship so the MoveTo below does not combine with
		// an older one.
		iTween.Stop(parentShip);
		ShowMeleeWeapons(true);
		ShowWeaponTrails(true);

		Hashtable moveTo = new Hashtable();
		moveTo.Add("easeType", "easeOutCubic");
		moveTo.Add("position", targetPosition);
		moveTo.Add("time", duration);
		moveTo.Add("delay", delay);
		iTween.MoveTo(parentShip, moveTo);

		Animator anim = parentShip.GetComponentInChildren<Animator> ();

		if(anim!=null){
			anim.Play("Special", -1, 0.378f);
			// Speed 0 holds the pose at 0.378 of the clip while the ship moves.
			anim.speed = 0;
		}
	}
	
	public IEnumerator AddExplosions ()
	{

		// An empty name skips the whole effect, including the sound.
		if(fxExplosionName!=string.Empty){
			float elapsedTime = 0;
			while (elapsedTime < 0.5f) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			GameObject explosion = CombatUIUtil.current.GetFxObject (fxExplosionName, targetShip.transform.position, targetShip.transform.rotation, 3);
			explosion.SetActive (true);
			if(sfxExplosionName!=string.Empty){
				AudioManager.current.play_sfx(sfxExplosionName, false);
			}
		}	
	}
	
	public IEnumerator PlayAttackAnimation ()
	{

		Animator anim = parentShip.GetComponentInChildren<Animator> ();
		if (anim == null) {
			yield break;
		}
		anim.Play ("Special", -1, 0.244f);
		anim.speed = 0.8f;
		anim.SetBool ("isSpecial", true);
		ShowWeaponTrails (true);

		float elapsedTime = 0;		
		while (elapsedTime < 2f) {
			elapsedTime += Time.deltaTime;
			float ct = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
			// Exits once the clip is between 0.666 and 1; the 2-second cap ends the wait if that
			// window is never reached.
			if(ct < 1 && ct >= 0.666f ){
				break;
			}
			yield return null;
		}
	
		anim.speed = 0;
	}
	
	public void ShowMeleeWeapons(bool flg){
		MechaPrefabScript mps = parentShip.GetComponentInChildren<MechaPrefabScript>();
		if(mps!=null){
			if(mps.RangedWeapons!=null){
				for(int i=0;i<mps.RangedWeapons.Length;i++){
					if(mps.RangedWeapons[i]==null){
						continue;
					}
					// Ranged weapons get the opposite of flg, so true shows melee and hides
					// ranged; null slots are skipped.
					mps.RangedWeapons[i].SetActive(!flg);
				}
			}
			if(mps.MeleeWeapons!=null){
				for(int i=0;i<mps.MeleeWeapons.Length;i++){
					if(mps.MeleeWeapons[i]==null){
						continue;
					}
					mps.MeleeWeapons[i].SetActive(flg);
				}
			}
		}
	}
	
	public void ShowWeaponTrails(bool flg){
		MechaPrefabScript mps = parentShip.GetComponentInChildren<MechaPrefabScript>();
		if(mps!=null ){
			if(mps.WeaponTrails!=null){
				for(int i=0;i<mps.WeaponTrails.Length;i++){
					if(mps.WeaponTrails[i]==null){
						continue;
					}
					mps.WeaponTrails[i].SetActive(flg);
				}
			}
		}
	}
	
}
