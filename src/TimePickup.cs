/*
 * A pickup that starts the time-scale effect when consumed, refusing while one is already running.
 * The static timePickupActive flag rises when any time pickup is enabled and falls when one is
 * consumed.
 */
using UnityEngine;

public class TimePickup : Pickup
{
    public static bool timePickupActive = false;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Init()
    {
        timePickupActive = true;
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        if (TimeScaleController.instance.timescaling)
        {
            return;
        }

        // Acts only if the raycast hit this object.
        TimePickup tPickup = hitInfo.transform.gameObject.GetComponent<TimePickup>();

        if (tPickup == this)
        {
            base.ConsumePickup(hitInfo);
            timePickupActive = false;

            FXManager.instance.CreateFX(FXManager.FXType.TimePickup, transform.position, Quaternion.identity);
            TimeScaleController.instance.TimeScale();
            gameObject.SetActive(false);
        }
    }
}
