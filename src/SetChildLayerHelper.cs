/*
 * On Awake, moves its parent and every object beneath that parent, itself and siblings included,
 * onto the layer named by layerName; without a parent nothing changes.
 */
using UnityEngine;

public class SetChildLayerHelper : MonoBehaviour {
    public string layerName = "Default";

    void Awake() {
        if (transform.parent != null && transform.parent.gameObject != null) {
            GameObject parentGameObject = transform.parent.gameObject;
            foreach (Transform trans in parentGameObject.GetComponentsInChildren<Transform>()) {
                trans.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }
    }
}
