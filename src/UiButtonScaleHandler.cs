/*
 * Gives every Button under this object, inactive ones included, a hover and press scale animation
 * by attaching a private animator component in Start. The animator tracks hover and left-button
 * press from pointer events. It tweens the button's scale toward its base scale times the press,
 * hover or neutral multiplier, and press wins over hover. Buttons that already carry an animator
 * are skipped, so nested handlers do not stack animators on one button.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiButtonScaleHandler : MonoBehaviour
{
    [SerializeField] private float _hoverScale = 1.06f;
    [SerializeField] private float _pressScale = 0.94f;
    [SerializeField] private float _duration = 0.12f;
    [SerializeField] private Ease _ease = Ease.OutQuad;

    private void Start()
    {
        var buttons = GetComponentsInChildren<Button>(true);
        foreach (var uiButton in buttons)
        {
            if (uiButton.TryGetComponent<ButtonScaleAnimator>(out _))
                continue;

            uiButton
                .gameObject
                .AddComponent<ButtonScaleAnimator>()
                .Initialize(uiButton, _hoverScale, _pressScale, _duration, _ease);
        }
    }

    /// <summary>
    /// Holds the state for one button. Initialize must run before any pointer event, because
    /// UpdateScale reads _button.
    /// </summary>
    private class ButtonScaleAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private Button _button;
        private Vector3 _baseScale;
        private float _hoverScale;
        private float _pressScale;
        private float _duration;
        private Ease _ease;
        private bool _isHovered;
        private bool _isPressed;
        private Tween _scaleTween;

        public void Initialize(Button button, float hoverScale, float pressScale, float duration, Ease ease)
        {
            _button = button;
            // The pivot is centred before the base scale is read, so the button scales around its
            // middle rather than a corner.
            CenterPivot();                
            _baseScale = transform.localScale;
            _hoverScale = hoverScale;
            _pressScale = pressScale;
            _duration = duration;
            _ease = ease;
        }

        private void OnDisable()
        {
            _scaleTween?.Kill();
            _isHovered = false;
            _isPressed = false;
            // Resetting here brings a button that was hidden mid-hover or mid-press back at its
            // base scale.
            transform.localScale = _baseScale;
        }

        private void OnDestroy() => _scaleTween?.Kill();

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            UpdateScale();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            // Leaving also clears the press, so dragging off a held button returns it to its base
            // size.
            _isPressed = false;
            UpdateScale();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button counts, so right and middle clicks do not shrink the button.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            _isPressed = true;
            UpdateScale();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            _isPressed = false;
            UpdateScale();
        }

        private void CenterPivot()
        {
            var rt = (RectTransform)transform;
            var center = new Vector2(0.5f, 0.5f);
            if (rt.pivot == center) return;

            // Changing the pivot alone would shift the rect, so anchoredPosition moves by the
            // pivot change times size and scale. For example, a 200x100 rect at scale 1 with pivot
            // (0,0) moves by (100,50).
            var size = rt.rect.size;
            var pivotDelta = center - rt.pivot;
            var posOffset = new Vector2(
                pivotDelta.x * size.x * rt.localScale.x,
                pivotDelta.y * size.y * rt.localScale.y
            );

            rt.pivot = center;
            rt.anchoredPosition += posOffset;
        }

        private void UpdateScale()
        {
            // A non-interactable button returns to its base scale whatever its hover or press
            // state.
            if (!_button.interactable)
            {
                TweenTo(_baseScale);
                return;
            }

            // With the default values, pressed gives 0.94, hovered gives 1.06 and neither gives 1,
            // each times the base scale.
            var multiplier = _isPressed ? _pressScale : _isHovered ? _hoverScale : 1f;
            TweenTo(_baseScale * multiplier);
        }

        private void TweenTo(Vector3 targetScale)
        {
            // Killing the old tween lets the new one start from the current scale. Unscaled time
            // keeps it running while the game is paused.
            _scaleTween?.Kill();
            _scaleTween = transform
                .DOScale(targetScale, _duration)
                .SetEase(_ease)
                .SetUpdate(true);
        }
    }
}
