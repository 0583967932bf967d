/*
 * Pushes a 2D rigidbody upward each physics step while it sits below the water surface reported by
 * Water.instance.
 */
using UnityEngine;

public class Bouyancy : MonoBehaviour
{
    private Rigidbody2D rBody;

    private Transform xForm;
    
    public float bouyancyRate = 1f;

    public float maxYHeight = 1f;

    void Awake()
    {
        xForm = transform;
        rBody = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        // The x component of GetYInfo is compared against this object's y, as the surface height
        // at this position.
        Vector2 yInfo = Water.instance.GetYInfo(xForm.position);

        // Below water plane?
        if (xForm.position.y < yInfo.x) {
            // A constant force is added every fixed step while below the surface, so the body
            // rises and then bobs around the surface.
            rBody.AddForce(Vector2.up * bouyancyRate, ForceMode2D.Force);
        }
    }
}
