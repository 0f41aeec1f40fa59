/*
 * Turns every assigned heavy and medium turret by one eighth of a turn around Y. Each call first
 * snaps a turret back to the identity rotation, so the turret ends at the same angle however often
 * RotateTurrets is called. One shared iTween argument table drives all turrets, and the rotate
 * sound plays once per call.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Handles rotating turrets
/// </summary>
public class ShipTurretScript : MonoBehaviour {

	public GameObject[] heavyTurrets;
	public GameObject[] mediumTurrets;
	
	private Quaternion defaultRotate;
	
	void Start () {
		defaultRotate = Quaternion.identity;
	}
	
	public void RotateTurrets(float timeToRotate = 2.0f) {
		
		GameObject currentTurret;
		// iTween's RotateBy multiplies amount by 360, so 0.125 on Y is a 45 degree turn spread
		// linearly over timeToRotate seconds.
		Vector3 amountToBeRotated = new Vector3(0.0f, 0.125f, 0.0f);
		
		Hashtable args3 = new Hashtable();
		args3.Add( "amount" , amountToBeRotated );
		args3.Add( "easeType" , "linear" );
		args3.Add( "time" , timeToRotate );
		
		AudioManager.current.play_sfx("sfx_turret_rotate1", false);
		
		if(heavyTurrets != null) {
			for(int i = 0; i < heavyTurrets.Length; i++) {
				currentTurret = heavyTurrets[i];
				// Empty slots in the inspector arrays are skipped rather than stopping the loop.
				if(currentTurret==null){
					continue;
				}
				
				// This sets the world rotation, so a turret under a rotated parent starts from
				// world identity rather than from its local zero.
				currentTurret.transform.rotation = defaultRotate;
				iTween.RotateBy(currentTurret, args3);
			}
		}
		
		if(mediumTurrets != null) {
			for(int i = 0; i < mediumTurrets.Length; i++) {
				currentTurret = mediumTurrets[i];
				if(currentTurret==null){
					continue;
				}
				
				currentTurret.transform.rotation = defaultRotate;
				iTween.RotateBy(currentTurret, args3);
			}
		}			
	}
}
