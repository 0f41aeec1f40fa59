// Stand-in for 2DxFX's _2dxFX_Shiny_Reflect (sprite shine shader effect): nothing is drawn here.
using UnityEngine;

public class _2dxFX_Shiny_Reflect : MonoBehaviour { }
