/*
 * Asset of drill tuning values: movement and rotation speeds, a multiplier limited to 0..1, recoil
 * speed and duration, and damage per hit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DrillConfig", menuName = "Game/Drill Config")]
public class DrillConfig : ScriptableObject
{
    [field: SerializeField] public float MoveSpeed { get; private set; } = 8f;
    [field: SerializeField] public float RotationSpeed { get; private set; } = 20f;
    [field: SerializeField][field: Range(0f, 1f)] public float GripSpeedMultiplier { get; private set; }
    [field: SerializeField] public float RecoilSpeed { get; private set; } = 6f;
    [field: SerializeField] public float RecoilDuration { get; private set; } = 0.12f;
    [field: SerializeField] public int Damage { get; private set; } = 1;
}
