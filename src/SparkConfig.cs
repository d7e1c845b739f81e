/*
 * Asset holding a maximum charge, a per-second decay amount, and lower and upper bounds for light
 * radius and intensity, all set in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SparkConfig", menuName = "Game/Spark Config")]
public class SparkConfig : ScriptableObject
{
    [field: SerializeField] public float MaxCharge { get; private set; } = 100f;
    [field: SerializeField] public float DecayPerSecond { get; private set; } = 4f;
    [field: SerializeField] public float MinLightRadius { get; private set; } = 1.5f;
    [field: SerializeField] public float MaxLightRadius { get; private set; } = 7f;
    [field: SerializeField] public float MinLightIntensity { get; private set; } = 0.4f;
    [field: SerializeField] public float MaxLightIntensity { get; private set; } = 1.5f;
}
