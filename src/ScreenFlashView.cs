/*
 * Flashes a screen overlay on every core strike. A quick ease-out fade to peak alpha is followed
 * by a long exponential fade back to zero.
 */
using DG.Tweening;
using UnityEngine;

public class ScreenFlashView : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _peakAlpha = 0.85f;
    [SerializeField] private float _fadeInDuration = 0.08f;
    [SerializeField] private float _fadeOutDuration = 1.2f;

    private Sequence _flashSequence;

    private void Awake()
    {
        _canvasGroup.alpha = 0f;
    }

    private void Start()
    {
        EarthCore.OnCoreStrike += PlayFlash;
    }

    private void OnDestroy()
    {
        // The event is static, so it would keep this view's handler after destruction unless it is
        // removed here.
        EarthCore.OnCoreStrike -= PlayFlash;
        _flashSequence?.Kill();
    }

    private void PlayFlash()
    {
        // Killing the previous sequence makes a new strike restart the flash from the current
        // alpha, so two sequences never run at once.
        _flashSequence?.Kill();

        _flashSequence = DOTween.Sequence()
            .Append(
                _canvasGroup.DOFade(_peakAlpha, _fadeInDuration).SetEase(Ease.OutQuad)
            )
            .Append(
                _canvasGroup.DOFade(0f, _fadeOutDuration).SetEase(Ease.OutExpo)
            );
    }
}
