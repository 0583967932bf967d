/*
 * Splashes the water when this body enters a water detector's trigger, with strength
 * fakeVelocity.y times mass over 150; y 300 and mass 1 give 2.
 */
using UnityEngine;

public class PhysicsSplasher : MonoBehaviour
{
    public Vector2 fakeVelocity;

    Rigidbody2D rBody;

    void Start()
    {
        rBody = GetComponent<Rigidbody2D>();
    }

    void OnTriggerEnter2D(Collider2D Hit)
    {
        WaterDetector wd = Hit.GetComponent<WaterDetector>();

        if (wd != null)
        {
            wd.parentWater.Splash(wd.xForm.position.x, (fakeVelocity.y * rBody.mass) / 150f);
        }
    }
}
