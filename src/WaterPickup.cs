/*
 * A pickup that returns water to the water volume when consumed, shows the gain, plays its sound
 * and effect and starts the water-drop powerup timer with a value of 1.5.
 */
using UnityEngine;

public class WaterPickup : Pickup
{

    public float water = 5;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        WaterPickup wPickup = hitInfo.transform.gameObject.GetComponent<WaterPickup>();

        if (wPickup == this)
        {
            base.ConsumePickup(hitInfo);
            // The cast drops the fraction, so water 5.7 shows as +5.
            GameScreen.DisplayWaterChange("+" + ((int)water).ToString());
            WaterVolume.instance.ReturnWater(water, water);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterPickup, xForm.position);
            FXManager.instance.CreateFX(FXManager.FXType.WaterPickup, transform.position, Quaternion.identity);
            Armory.instance.ActivatePowerupTimer(Armory.PowerupType.WaterDrop, 1.5f);
            gameObject.SetActive(false);
        }
    }
}
