using UnityEngine;
using System.Collections;

/// <summary>
/// The pool, in percent. Water a spunge or ship holds is pending (potentialWaterCount); returned
/// water is on its way back (returningWater) until it lands. The statics are reset in Awake, as
/// GameManager does, because they outlive a scene reload.
/// </summary>
public class WaterVolume : MonoBehaviour {

	public static WaterVolume instance;

	public static float remainingWater = 100.0f;
	public static bool waterEmpty = false;
	public static float potentialWaterCount = 0.0f;

	// Time returned water takes to land in the pool.
	public float returnTime = 0.5f;

	int returning;

	public bool returningWater {
		get { return returning > 0; }
	}

	void Awake() {
		instance = this;
		remainingWater = 100.0f;
		waterEmpty = false;
		potentialWaterCount = 0.0f;
	}

	/// <summary>
	/// Water moves in whole steps of 1/65536 percent: below 128 percent the float sums of what is
	/// pending and of what each spunge or ship holds are then exact, and come back to exactly 0.
	/// </summary>
	static float Steps(float amount) {
		return Mathf.Round(amount * 65536.0f) / 65536.0f;
	}

	/// <summary>
	/// Takes amount from the pool at once. The surface splashes by splash, the caller's full
	/// amount.
	/// </summary>
	public void LoseWater(float amount, float splash) {
		remainingWater = Mathf.Max(0.0f, Steps(remainingWater - amount));
		waterEmpty = remainingWater <= 0.0f;
		if (splash > 0.0f && Water.instance) {
			Water.instance.Splash(transform.position.x, -splash * 0.05f);
		}
	}

	/// <summary>
	/// Takes up to amount from the pool into a spunge or ship, pending while it is held. Returns
	/// what was taken.
	/// </summary>
	public float TakeWater(float amount) {
		float take = Mathf.Min(Steps(amount), remainingWater);
		if (take > 0.0f) {
			potentialWaterCount += take;
			LoseWater(take, 0.0f);
		}
		return take;
	}

	/// <summary>
	/// Water a killed spunge or ship held is no longer pending: it is shown and sent back.
	/// </summary>
	public void ReturnHeldWater(float held) {
		potentialWaterCount -= held;
		GameScreen.DisplayWaterChange("+" + ((int)held).ToString());
		ReturnWater(held, held);
	}

	/// <summary>
	/// Sends amount back; it lands after returnTime, at most filling the pool.
	/// </summary>
	public void ReturnWater(float amount, float splash) {
		returning++;
		StartCoroutine(Return(amount, splash));
	}

	IEnumerator Return(float amount, float splash) {
		yield return new WaitForSeconds(returnTime);
		remainingWater = Mathf.Min(100.0f, Steps(remainingWater + amount));
		waterEmpty = remainingWater <= 0.0f;
		returning--;
		if (splash > 0.0f && Water.instance) {
			Water.instance.Splash(transform.position.x, splash * 0.05f);
		}
	}
}
