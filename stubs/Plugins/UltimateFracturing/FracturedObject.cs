// Stand-in for Ultimate Fracturing & Destruction's FracturedObject: there are no chunk meshes here, so an explosion only records where it happened.
using UnityEngine;

public class FracturedObject : MonoBehaviour
{
    public bool exploded;
    public Vector3 explosionPosition;
    public float explosionForce;

    public void Explode(Vector3 position, float force)
    {
        exploded = true;
        explosionPosition = position;
        explosionForce = force;
    }
}
