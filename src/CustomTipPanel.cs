/*
 * Holds the per-language tip objects that the loading panel switches between by name.
 */
using UnityEngine;

public class CustomTipPanel : MonoBehaviour {
    public GameObject[] langObj;
}
