/*
 * Registers itself as the static instance when enabled. Flash picks a random sprite, then fires
 * the Flash animation trigger.
 */
using UnityEngine;

public class MuzzleFlash : MonoBehaviour
{
    public static MuzzleFlash instance;
	Animator animator;
	SpriteRenderer sr;
	public Sprite[] sprites;

    void OnEnable()
    {
        instance = this;
        animator = GetComponent<Animator>();
		sr = GetComponent<SpriteRenderer>();
    }

	public void Flash()
	{
		sr.sprite = sprites[Random.Range(0, sprites.Length) ];
		animator.SetTrigger("Flash");
	}
}
