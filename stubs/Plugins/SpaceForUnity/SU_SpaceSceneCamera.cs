// Stand-in for Space for Unity's SU_SpaceSceneCamera (space backdrop camera); the game only turns its transform.
using UnityEngine;

public class SU_SpaceSceneCamera : MonoBehaviour { }
