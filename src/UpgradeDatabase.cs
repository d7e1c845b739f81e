/*
 * Asset gathering every upgrade config into one inspector-editable array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradeDatabase", menuName = "Game/Upgrade Database")]
public class UpgradeDatabase : ScriptableObject
{
    [field: SerializeField] public UpgradeConfig[] Upgrades { get; private set; }
}
