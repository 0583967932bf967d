/*
 * Tints a particle system's start color from a per-background palette. It registers with the
 * background selection so later changes can call UpdateColor with the chosen index.
 */
using UnityEngine;

public class ParticleSceneColor : MonoBehaviour
{
    public Color[] colors;

    ParticleSystem pSystem;

    void Awake()
    {
        pSystem = GetComponent<ParticleSystem>();
    }

    void Start()
    {
        BackgroundSelection.instance.particleColors.Add(this);
        UpdateColor(GameData.GetBackground());
    }

    public void UpdateColor(int index)
    {
        pSystem.startColor = colors[index];
    }
}
