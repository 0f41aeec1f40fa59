// Stand-in for GUI Animator's GEAnim (UI move-in animation): MoveIn puts the element straight into its shown state.
using UnityEngine;

public class GEAnim : MonoBehaviour
{
    Vector3 shownScale = Vector3.one;

    void Awake() { shownScale = transform.localScale; }

    // The element ends shown at the scale it was made with (the game shrinks buttons before the animation).
    public void MoveIn()
    {
        gameObject.SetActive(true);
        transform.localScale = shownScale;
    }
}
