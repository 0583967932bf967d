/*
 * A pickup that enables the water ship when consumed, then moves back to its Awake position. It
 * skips the base ConsumePickup, leaving the first-spawn flags unchanged.
 */
using UnityEngine;

public class WaterShipPickup : Pickup
{
    Vector3 startPosition;

    protected override void Awake()
    {
        base.Awake();
        startPosition = transform.position;
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        WaterShipPickup shpPickup = hitInfo.transform.gameObject.GetComponent<WaterShipPickup>();

        if (shpPickup == this)
        {
            GameManager.instance.EnableWaterShip();
            gameObject.SetActive(false);
            transform.position = startPosition;
        }
    }
}
