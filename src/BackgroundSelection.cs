using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the background, one per character, and recolours the registered particle systems for it.
/// </summary>
public class BackgroundSelection : MonoBehaviour {

	public static BackgroundSelection instance;

	public SpriteRenderer background;

	public Sprite[] backgrounds;

	[System.NonSerialized]
	public List<ParticleSceneColor> particleColors = new List<ParticleSceneColor>();

	void Awake() {
		instance = this;
		background.sprite = backgrounds[GameData.GetBackground()];
	}

	public void SetBackground(Sprite sprite) {
		int index = System.Array.IndexOf(backgrounds, sprite);
		background.sprite = sprite;

		foreach (ParticleSceneColor p in particleColors) {
			p.UpdateColor(index);
		}
	}
}
