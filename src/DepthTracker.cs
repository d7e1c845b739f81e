/*
 * Converts the drill's downward travel since Start into whole metres and raises OnDepthChanged
 * only when that value grows, so depth never falls when the drill rises.
 */
using System;
using UnityEngine;

public class DepthTracker : MonoBehaviour
{
    [SerializeField] private Transform _drillTransform;
    [field: SerializeField] public int TargetDepth { get; private set; }
    [field: SerializeField] public float UnitsPerMeter { get; private set; } = 1f;

    public int CurrentDepth { get; private set; }
    public event Action<int, int> OnDepthChanged;

    private float _startY;

    private void Start()
    {
        _startY = _drillTransform.position.y;
    }

    private void Update()
    {
        // With UnitsPerMeter 2, descending 5 units gives depth 2.
        int newDepth = Mathf.FloorToInt((_startY - _drillTransform.position.y) / UnitsPerMeter);

        if (newDepth > CurrentDepth)
        {
            CurrentDepth = newDepth;
            OnDepthChanged?.Invoke(CurrentDepth, TargetDepth);
        }
    }
}
