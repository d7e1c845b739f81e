/*
 * Sets the camera background from a gradient keyed to depth progress and eases toward that colour
 * each frame. Once the core strike fires, depth updates and easing stop, and a single tween moves
 * the colour to the ignition colour.
 */
using DG.Tweening;
using UnityEngine;
using VContainer;

public class DepthBackgroundController : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private Gradient _depthGradient;

    [SerializeField] private float _smoothSpeed = 3f;

    [Header("Core Strike FX")]
    [SerializeField] private Color _ignitedBackgroundColor = new(1f, 0.85f, 0.5f);
    [SerializeField] private float _strikeColorDuration = 1.2f;

    private Color _targetColor;
    private bool _isIgnited;

    private Tween _colorTween;
    private DepthTracker _depthTracker;

    [Inject]
    public void Construct(DepthTracker depthTracker)
    {
        _depthTracker = depthTracker;
    }

    private void Start()
    {
        _targetColor = _depthGradient.Evaluate(0f);
        _camera.backgroundColor = _targetColor;

        _depthTracker.OnDepthChanged += HandleDepthChanged;
        EarthCore.OnCoreStrike += HandleCoreStrike;
    }

    private void OnDestroy()
    {
        _depthTracker.OnDepthChanged -= HandleDepthChanged;
        EarthCore.OnCoreStrike -= HandleCoreStrike;
        _colorTween?.Kill();
    }

    private void Update()
    {
        // After ignition Update must stand aside, or its lerp would fight the tween.
        if (_isIgnited) return;

        if (_camera.backgroundColor != _targetColor)
        {
            // Moves the colour by a fraction _smoothSpeed × deltaTime of the remaining gap each
            // frame, e.g. 3 × 0.016 ≈ 5% at 60 fps.
            _camera.backgroundColor = Color.Lerp(
                _camera.backgroundColor,
                _targetColor,
                _smoothSpeed * Time.deltaTime
            );
        }
    }

    private void HandleDepthChanged(int currentDepth, int targetDepth)
    {
        if (_isIgnited) return;

        // Depth 50 of 100 samples the gradient at 0.5; past the target, the colour holds at the
        // gradient's end.
        float t = Mathf.Clamp01((float)currentDepth / targetDepth);
        _targetColor = _depthGradient.Evaluate(t);
    }

    private void HandleCoreStrike()
    {
        _isIgnited = true;

        _colorTween?.Kill();
        _colorTween = _camera.DOColor(_ignitedBackgroundColor, _strikeColorDuration)
            .SetEase(Ease.OutExpo);
    }
}
