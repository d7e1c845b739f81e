/*
 * Asset-menu ScriptableObject that holds an AudioSource reference, the Sound library array, and a
 * global spatial blend. The Inspector limits that blend to the range 0 to 1, and it defaults to 1,
 * which is fully 3D.
 */
using UnityEngine;

namespace _Scripts.Scriptable_Objects.Configs
{
    [CreateAssetMenu(fileName = "SfxConfig", menuName = "Configs/SfxConfig")]
    public class SfxConfig : ScriptableObject
    {
        [field: SerializeField] public AudioSource SfxObject { get; private set; }
        [Header("SFX Library")]
        [field: SerializeField] public Sound[] Sounds { get; private set; }
        
        [Header("Global Audio Settings")]
        [field: SerializeField, Range(0f, 1f)] public float GlobalSpatialBlend { get; private set; } = 1f;
    }
}
