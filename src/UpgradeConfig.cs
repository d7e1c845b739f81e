/*
 * Asset describing one upgrade type as an array of levels, each pairing a cost with a value;
 * MaxLevel is just the array length.
 */
using Data_transfer;
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradeConfig", menuName = "Game/Upgrade Config")]
public class UpgradeConfig : ScriptableObject
{
    [field: SerializeField] public UpgradeType Type { get; private set; }
    [field: SerializeField] public LevelData[] Levels { get; private set; }
    public int MaxLevel => Levels.Length;

    [System.Serializable]
    public struct LevelData
    {
        public int Cost;
        public float Value;
    }
}
