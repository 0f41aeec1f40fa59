/*
 * Provides combat UI helpers through a static instance that registers itself in Awake. GetFxObject
 * places an effect object, taking it from a PoolManager pool when it can and otherwise loading it
 * from Resources, and removes it again after a delay. SetColour maps a colour name to the top and
 * bottom popup colours. CalculateHpLeft writes per-ship and per-side hp fractions into
 * CombatState, so it needs leftChars and rightChars from CombatState.InitCombat.
 */
using UnityEngine;

using UniRx;
using System;

public class CombatUIUtil : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake becomes current.
    /// </summary>
    public static CombatUIUtil current;

    // Floating Points
	public static Color32	PopupTextColorRedTop 		= new Color32(0xfd, 0x3a, 0x5e, 0xff);
	public static Color32	PopupTextColorRedBottom 	= new Color32(0xff, 0xb0, 0xbb, 0xff);

	public static Color32	PopupTextColorOrangeTop 	= new Color32(0xff, 0xc8, 0x01, 0xff);
	public static Color32	PopupTextColorOrangeBottom 	= new Color32(0xff, 0xfb, 0xbf, 0xff);

	public static Color32	PopupTextColorGreenTop 		= new Color32(0x09, 0xff, 0xb7, 0xff);
	public static Color32	PopupTextColorGreenBottom 	= new Color32(0xb5, 0xff, 0xe9, 0xff);

	public static Color32	PopupTextColorGreyTop 		= new Color32(0x93, 0x93, 0x93, 0xff);
	public static Color32	PopupTextColorGreyBottom 	= new Color32(0xe7, 0xe7, 0xe7, 0xff);

    public static Color32 	PopupTextColorWhite 		= new Color32(0xff, 0xff, 0xff, 0xff);
 
 	void Awake()
 	{
        current = this;
    }

    /// <summary>
    /// A pooled object has its iTween tweens stopped and is hidden while it is moved, so it
    /// reappears at the new pose; a UniRx timer returns it to the pool after despawnTime. Otherwise
    /// the prefab "FX/" + name is instantiated, or an empty GameObject is created, and it is
    /// destroyed after despawnTime. The result is never null.
    /// </summary>
    public GameObject GetFxObject(string prefabname, Vector3 position, Quaternion rotation, float despawnTime = 3f) {

        PoolManager.ObjectPool pool = PoolManager.Pool[prefabname];
        GameObject go = null;
        if (pool != null)
        {
            go = pool.Spawn(false);
            if (go != null)
            {
                iTween.Stop(go, true);
                go.SetActive(false);

                go.transform.position = position;
                go.transform.rotation = rotation;

                go.SetActive(true);
                Observable.Timer(TimeSpan.FromSeconds(despawnTime)).Subscribe(x => {
                    pool.Despawn(go);
                });
            }
        }

        if (go == null)
        {
            UnityEngine.Object prefab = Resources.Load("FX/" + prefabname);
            if (prefab != null) go = Instantiate(prefab, position, rotation) as GameObject;
            if (go == null) go = new GameObject();
            go.SetActive(true);
            Destroy(go, despawnTime);
        }

        return go;
    }
    /// <summary>
    /// Recognises "red", "green", "orange" and "grey"; null, empty or any other name gives white
    /// for both outputs.
    /// </summary>
    private void SetColour(string colour, out Color32 topColor, out Color32 bottomColor)
    {
        if (colour != null && colour != string.Empty)
        {
            if (colour == "red")
            {
                topColor = PopupTextColorRedTop;
                bottomColor = PopupTextColorRedBottom;
            }
            else if (colour == "green")
            {
                topColor = PopupTextColorGreenTop;
                bottomColor = PopupTextColorGreenBottom;
            }
            else if (colour == "orange")
            {
                topColor = PopupTextColorOrangeTop;
                bottomColor = PopupTextColorOrangeBottom;
            }
            else if (colour == "grey")
            {
                topColor = PopupTextColorGreyTop;
                bottomColor = PopupTextColorGreyBottom;
            }
            else
            {
                topColor = PopupTextColorWhite;
                bottomColor = PopupTextColorWhite;
            }
        }
        else
        {
            topColor = PopupTextColorWhite;
            bottomColor = PopupTextColorWhite;
        }
    }

    /// <summary>
    /// Each ship's hpLeft is the ratio of hp to hpMax, and each side's average is the mean of those
    /// ratios. Example: ships at 50/100 and 100/100 give 0.5 and 1.0, so the average is 0.75.
    /// </summary>
    public void CalculateHpLeft() {

		ShipCombat[] leftTeam = CombatState.leftChars;
        int leftCount = leftTeam.Length;

        CombatState.avgPlayerHpLeft = 0;
        for (int i = 0; i < leftCount; i++)
        {
            ShipCombat sShipCombat = leftTeam[i];
            sShipCombat.hpLeft = sShipCombat.hp / sShipCombat.hpMax;
            CombatState.avgPlayerHpLeft += sShipCombat.hpLeft;
        }
        CombatState.avgPlayerHpLeft /= leftCount;

        ShipCombat[] rightTeam = CombatState.rightChars;
        int rightCount = rightTeam.Length;

        CombatState.avgEnemyHpLeft = 0;
        for (int i = 0; i < rightCount; i++)
        {
            ShipCombat sShipCombat = rightTeam[i];
            sShipCombat.hpLeft = sShipCombat.hp / sShipCombat.hpMax;
            CombatState.avgEnemyHpLeft += sShipCombat.hpLeft;
        }
        CombatState.avgEnemyHpLeft /= rightCount;
    }

}
