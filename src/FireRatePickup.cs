/*
 * A pickup that boosts the fire rate through the game manager when consumed after its use delay.
 */
using UnityEngine;

public class FireRatePickup : Pickup
{
    protected override void Awake()
    {
        base.Awake();
    }

    public override void Init()
    {
       
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        // Acts only if the raycast hit this very object, so a hit on another pickup does nothing.
        FireRatePickup firPickup = hitInfo.transform.gameObject.GetComponent<FireRatePickup>();

        if (firPickup == this)
        {
            base.ConsumePickup(hitInfo);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Powerup, xForm.position);
            GameManager.instance.ActivateFireRatePickup();
            gameObject.SetActive(false);
        }
    }
}
