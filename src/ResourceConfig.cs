/*
 * Asset describing an ore: the overlay sprite a block shows, plus its rewards; MineralReward
 * becomes gold when the block breaks.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ResourceConfig", menuName = "Game/Resource Config")]
public class ResourceConfig : ScriptableObject
{
    [field: SerializeField] public Sprite OverlaySprite { get; private set; }
    [field: SerializeField] public float SparkReward { get; private set; }
    [field: SerializeField] public int MineralReward { get; private set; }
}
