/*
 * Sets a 2D rigidbody's centre of mass to the local position of a chosen marker transform.
 */
using UnityEngine;

public class CenterOfMass2D : MonoBehaviour
{
    public Transform com;

    void Awake()
    {
        // The marker's localPosition is taken as-is, so it matches the body's local space when the
        // marker is a direct child of this object.
        GetComponent<Rigidbody2D>().centerOfMass = com.localPosition;
    }
}
