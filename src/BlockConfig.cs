/*
 * Designer-editable asset describing a block type: its sprite, whether it ignores damage, and the
 * base colours Block varies for hit and break particles.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BlockConfig", menuName = "Game/Block Config")]
public class BlockConfig : ScriptableObject
{
    [field: SerializeField] public Sprite Sprite { get; private set; }
    [field: SerializeField] public bool IsIndestructible { get; private set; }
    [field: SerializeField] public Color HitParticleColor { get; private set; } = Color.gray;
    [field: SerializeField] public Color BreakParticleColor { get; private set; } = Color.gray;
}
