/*
 * Turns destroyed blocks into spark charge: while enabled, it listens to the generator and
 * forwards each positive SparkReward to the spark system.
 */
using UnityEngine;
using VContainer;

public class SparkCollector : MonoBehaviour
{
    [SerializeField] SparkSystem _sparkSystem;

    BlockGenerator _generator;

    [Inject]
    public void Construct(BlockGenerator generator)
    {
        _generator = generator;
    }

    void OnEnable()
    {
        _generator.OnBlockDestroyed += HandleBlockDestroyed;
    }

    void OnDisable()
    {
        _generator.OnBlockDestroyed -= HandleBlockDestroyed;
    }

    void HandleBlockDestroyed(ResourceConfig resource)
    {
        // A null resource or a zero reward adds nothing and plays no sound.
        if (resource == null) return;
        if (resource.SparkReward <= 0f) return;

        _sparkSystem.AddCharge(resource.SparkReward);
    }
}
