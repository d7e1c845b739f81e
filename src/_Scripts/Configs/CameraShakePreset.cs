/*
 * Holds a camera shake's duration and strength, 0.2 and 0.5 unless set, which other code reads but
 * sets only privately.
 */
using UnityEngine;

namespace _Scripts.Configs
{
    [CreateAssetMenu(fileName = "CameraShakePreset", menuName = "Configs/Camera Shake Preset")]
    public class CameraShakePreset : ScriptableObject
    {
        [field: SerializeField] public float Duration { get; private set; } = 0.2f;
        [field: SerializeField] public float Strength { get; private set; } = 0.5f;
    }
}
