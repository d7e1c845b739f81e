/*
 * Mirrors the depth tracker in a text label and a progress slider. It redraws at once on enable
 * and then on every depth change until the object is disabled.
 */
using UnityEngine;
using TMPro;
using VContainer;
using UnityEngine.UI;

public class DepthView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _depthText;
    [SerializeField] private Slider _progressSlider;

    private DepthTracker _depthTracker;

    [Inject]
    public void Construct(DepthTracker depthTracker) 
    {
        _depthTracker = depthTracker;
    }

    private void OnEnable() 
    {
        _depthTracker.OnDepthChanged += UpdateView;
        UpdateView(_depthTracker.CurrentDepth, _depthTracker.TargetDepth);
    }

    private void OnDisable() 
    {
        _depthTracker.OnDepthChanged -= UpdateView;
    }

    private void UpdateView(int depth, int targetDepth)
    {
        _depthText.text = depth.ToString();
        // Progress is depth over target, clamped to 0..1. For example, depth 30 with a target of
        // 120 gives 0.25, and depth 150 gives 1.
        _progressSlider.value = Mathf.Clamp01((float)depth / targetDepth);
    }
}
