/*
 * Serializable audio clip set with volume and pitch limits.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundLayer
{
    public AudioClip[] clips;
    [Range(0f, 1f)] public float volume = 1f;
    [Range(0.1f, 2f)] public float pitch = 1f;
}
