/*
 * A pickup that, once usable and hit directly, adds a token to the saved game data, plays its
 * sound and effect and hides itself.
 */
using UnityEngine;

public class TokenPickup : Pickup
{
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

        TokenPickup token = hitInfo.transform.gameObject.GetComponent<TokenPickup>();

        if (token == this)
        {
            base.ConsumePickup(hitInfo);
            GameData.AddToken();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.TokenPickup, xForm.position);
            FXManager.instance.CreateFX(FXManager.FXType.TokenPickup, transform.position, Quaternion.identity);
            gameObject.SetActive(false);
        }
    }
}
