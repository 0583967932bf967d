using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the screen to black over fadeTime, in unscaled time.
/// </summary>
public class ScreenFader : MonoBehaviour {

	public static ScreenFader instance;

	public Image fadeImage;

	public float fadeTime = 0.3f;

	bool fading;

	void Awake() {
		instance = this;
	}

	public void FadeOut() {
		fading = true;
		fadeImage.color = new Color(0, 0, 0, 0);
		fadeImage.gameObject.SetActive(true);
	}

	void Update() {
		if (!fading) {
			return;
		}

		Color c = fadeImage.color;
		c.a = Mathf.Min(1.0f, c.a + Time.unscaledDeltaTime / fadeTime);
		fadeImage.color = c;
		fading = c.a < 1.0f;
	}
}
