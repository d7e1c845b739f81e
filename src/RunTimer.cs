/*
 * Times a run from briefing completion to the core strike and counts the blocks destroyed in that
 * run. It subscribes to the three events in Initialize and unsubscribes in Dispose.
 */
using System;
using UnityEngine;
using VContainer;
using VContainer.Unity;

public class RunTimer : IInitializable, IDisposable
{
    public int DestroyedBlocksCount { get; private set; }
    /// <summary>
    /// Live while running and frozen after the stop; before any start both times are 0, giving 0.
    /// </summary>
    public float ElapsedSeconds => _isRunning 
        ? Time.time - _startTime 
        : Mathf.Max(0f, _endTime - _startTime);

    float _startTime;
    float _endTime;
    bool _isRunning;

    BlockGenerator _blockGenerator;

    [Inject]
    public void Construct(BlockGenerator blockGenerator)
    {
        _blockGenerator = blockGenerator;
    }

    public void Initialize()
    {
        MissionBriefingView.OnBriefingCompleted += StartTimer;
        EarthCore.OnCoreStrike += StopTimer;
        _blockGenerator.OnBlockDestroyed += HandleBlockDestroyed;
    }

    public void Dispose()
    {
        MissionBriefingView.OnBriefingCompleted -= StartTimer;
        EarthCore.OnCoreStrike -= StopTimer;
        _blockGenerator.OnBlockDestroyed -= HandleBlockDestroyed;
    }

    public string GetFormattedTime()
    {
        TimeSpan t = TimeSpan.FromSeconds(ElapsedSeconds);
        // TotalMinutes is used so minutes can exceed 59; 3725 seconds formats as 62:05.
        return $"{(int)t.TotalMinutes:00}:{t.Seconds:00}";
    }

    void StartTimer()
    {
        // The count resets at the start, so blocks destroyed before the briefing completes are
        // dropped.
        DestroyedBlocksCount = 0;
        _startTime = Time.time;
        _endTime = _startTime;
        _isRunning = true;
    }

    void StopTimer()
    {
        // A stop before any start, or a repeated strike, is ignored and the first end time is
        // kept.
        if (!_isRunning) return;

        _endTime = Time.time;
        _isRunning = false;
    }

    private void HandleBlockDestroyed(ResourceConfig resource)
    {
        DestroyedBlocksCount++;
    }
}
