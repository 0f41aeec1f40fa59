// Stand-in for FORGE3D's F3DTime (effects timer component): the stand-in effects need no timer of their own.
using UnityEngine;

public class F3DTime : MonoBehaviour { }
