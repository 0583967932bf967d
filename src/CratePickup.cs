/*
 * A breakable crate kept in the spawner's crate pool. Each usable hit counts one tap, playing the
 * break sound and debris. When taps reach tapsToBreak it drops a pickup just above itself, lowers
 * the spawner's active crate count and deactivates. BreakOpen does the same break at once, without
 * a canUse check.
 */
using UnityEngine;

public class CratePickup : Pickup
{
    /// <summary>
    /// With the default of 1 the first usable hit breaks the crate, as taps is 1 after its
    /// increment.
    /// </summary>
    public int tapsToBreak = 1;
    public float pickpDropYOffset = 0.25f;
    public string spawnerName = "CrateSpawner";

    int taps = 0;

    protected override void Awake()
    {
        base.Awake();
    }

    public void BreakOpen()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CrateBreak, xForm.position);
        FXManager.instance.CreateFX(FXManager.FXType.CrateDebris, xForm.position, xForm.rotation);
        // A crate at y = 2 with the default offset of 0.25 drops its pickup at y = 2.25.
        PickupSpawner.instance.SpawnPickup(new Vector3(xForm.position.x, xForm.position.y + pickpDropYOffset, xForm.position.z));
        // Reset before deactivation so a reused crate starts counting from zero.
        taps = 0;
        PickupSpawner.instance.activeCrates--;
        gameObject.SetActive(false);
    }

    public override void ConsumePickup(RaycastHit2D hitInfo)
    {
        if (!canUse)
        {
            return;
        }

        // The base ConsumePickup is not called here, so hitting a crate leaves the first-spawn
        // flags unchanged.
        taps++;

        if (taps >= tapsToBreak)
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CrateBreak, xForm.position);
            FXManager.instance.CreateFX(FXManager.FXType.CrateDebris, xForm.position, xForm.rotation);
            PickupSpawner.instance.SpawnPickup(new Vector3(xForm.position.x, xForm.position.y + pickpDropYOffset, xForm.position.z));
            taps = 0;
            PickupSpawner.instance.activeCrates--;
            gameObject.SetActive(false);
        }
        else
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CrateBreak, xForm.position);
            FXManager.instance.CreateFX(FXManager.FXType.CrateDebris, xForm.position, xForm.rotation);
        }
    }
}
