using UnityEngine;

public class MinigunBarrelSpin : MonoBehaviour {
    
    public GameObject Barrels;
	public float MaxSpinRate = 1500f; // Degrees per second at full spin

    public float SpinUpTime = 2f; // Seconds to reach SpinRate

    public bool isFiring = false;

    private float SpinUpTimer = 0f;
    private float theta = 0f;
    

	// Update is called once per frame
	void Update () 
    {
        if (isFiring)
        {
            // The timer is clamped to 0..SpinUpTime, so spin ramps up and down linearly at the
            // same rate.
            SpinUpTimer = Mathf.Clamp(SpinUpTimer + Time.deltaTime, 0f, SpinUpTime);
        }
        else
        {
            SpinUpTimer = Mathf.Clamp(SpinUpTimer - Time.deltaTime, 0f, SpinUpTime);
        }

        // The rate scales with the timer. Halfway (1 s of 2 s) gives 750 degrees per second at the
        // default MaxSpinRate. A SpinUpTime of 0 yields NaN.
        theta = ( SpinUpTimer / SpinUpTime ) * MaxSpinRate * Time.deltaTime;

		Barrels.transform.Rotate (0f, 0f, theta);
	}
}
