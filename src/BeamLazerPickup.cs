/*
 * A pickup that, once its use delay has passed, records the consumption, arms the beam laser,
 * plays a power-up sound at its position and hides itself.
 */
using UnityEngine;

public class BeamLazerPickup : Pickup
{
    public override void Init()
    {
        
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        base.ConsumePickup(hitInfo);

        BeamLazer.instance.PickupBeamLazer();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Powerup, xForm.position);
        gameObject.SetActive(false);
    }
}
