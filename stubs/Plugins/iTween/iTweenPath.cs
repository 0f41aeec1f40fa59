// Stand-in for iTweenPath (iTween Visual Editor): the named paths are scene content that is not here.
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    // No path is drawn in any scene here: every name gives a one-point path at the origin.
    public static Vector3[] GetPath(string requestedName)
    {
        return new Vector3[] { Vector3.zero };
    }
}
