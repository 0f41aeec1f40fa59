/*
 * Tries out UniRx observables: Start logs each new position of the assigned button's transform,
 * and each Q key release attaches triggers to the cube whose subscription logs and then removes
 * them.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;

public class TestUniRx : MonoBehaviour 
{
    public Button btnTest;
    public GameObject cube;

	// Use this for initialization
	void Start () 
    {
        if (btnTest != null)
        {
            // ObserveEveryValueChanged polls the position every frame and emits only when it
            // differs from the last value.
            btnTest.transform.ObserveEveryValueChanged(x => x.transform.position).Subscribe(x =>
            {
                Utils.DebugLog("x is : " + x);
            }); 
        }   
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (Input.GetKeyUp(KeyCode.Q))
        {
            Utils.DebugLog("QQQ");

            // As a MonoBehaviour
            cube.AddComponent<ObservableVisibleTrigger>().FixedUpdateAsObservable()
                .Subscribe(_ =>
                {
                    // This runs on the cube's fixed update, not on visibility; the destroys below
                    // remove the trigger components this subscription was built on.
                    Utils.DebugLog("it became visible");
                    
                    ObservableVisibleTrigger visibleTrigger = cube.GetComponent<ObservableVisibleTrigger>();
                    if (visibleTrigger != null)
                    {
                        Destroy(visibleTrigger);
                    }

                    ObservableFixedUpdateTrigger fixedUpdateTrigger = cube.GetComponent<ObservableFixedUpdateTrigger>();
	                if (fixedUpdateTrigger != null)
	                {
	                    Destroy(fixedUpdateTrigger);
	                }
                });
        }
	}
}
