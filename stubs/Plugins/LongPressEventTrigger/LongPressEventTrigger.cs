// Stand-in for the community UI script LongPressEventTrigger (a long press on a UI element); the game only disables it.
using UnityEngine;

public class LongPressEventTrigger : MonoBehaviour { }
