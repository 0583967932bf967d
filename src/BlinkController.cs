/*
 * Makes a character's eyes blink at random, switching one sprite between open and closed images.
 * Update waits a random delay, closes the eyes for a random duration, then opens them, using the
 * blinking flag and two timestamps. When dead is set, the eyes stay closed. The world-space
 * SpriteRenderer wins over the UI Image when both are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkController : MonoBehaviour
{
    public Image UIeyes;

    public SpriteRenderer eyes;

    public Sprite spriteOpen;

    public Sprite spriteClosed;

    public float minBlinkDelay = 0.25f;

    public float maxBlinkDelay = 3.0f;

    public float minBlinkDuration = 0.15f;

    public float maxBlinkDuration = 0.25f;

    public float nextBlinktime;

    public float finishBlinkTime;

    public bool dead;

    private bool blinking;
    
    void Start()
    {
        nextBlinktime = Time.time + Random.Range(minBlinkDelay, maxBlinkDelay);
        // A placeholder only: it is overwritten the moment a blink begins.
        finishBlinkTime = Time.time + Random.Range(minBlinkDuration, maxBlinkDuration);
    }

    /// <summary>
    /// Reapplies the sprite for the current blink state, for callers that need the eyes redrawn at
    /// once.
    /// </summary>
    public void UpdateEyes()
    {
        if (blinking) {
            if (eyes) {
                eyes.sprite = spriteClosed;
            }
            else if (UIeyes) {
                UIeyes.sprite = spriteClosed;
            }
        }
        else {
            if (eyes) {
                eyes.sprite = spriteOpen;
            }
            else if (UIeyes) {
                UIeyes.sprite = spriteOpen;
            }
        }
    }
    
    void Update()
    {
        if (dead) {
            if (eyes) {
                eyes.sprite = spriteClosed;
            }
            else if (UIeyes) {
                UIeyes.sprite = spriteClosed;
            }
            return;
        }

        // With the defaults, the eyes stay open for 0.25 to 3 seconds, then close for 0.15 to 0.25
        // seconds.
        if ((Time.time > nextBlinktime) && !blinking) {
            if (eyes) {
                eyes.sprite = spriteClosed;
            }
            else if (UIeyes) {
                UIeyes.sprite = spriteClosed;
            }
            finishBlinkTime = Time.time + Random.Range(minBlinkDuration, maxBlinkDuration);
            blinking = true;
        }
        else if (blinking && (Time.time > finishBlinkTime)) {
            if (eyes) {
                eyes.sprite = spriteOpen;
            }
            else if (UIeyes) {
                UIeyes.sprite = spriteOpen;
            }
            nextBlinktime = Time.time + Random.Range(minBlinkDelay, maxBlinkDelay);
            blinking = false;
        }
    }
}
