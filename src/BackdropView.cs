/*
 * Fades a full-screen backdrop between transparent and a set alpha, blocking pointer input while
 * it is shown and deactivating its object once it is fully hidden. Show and Hide each kill the
 * running fade first, so switching midway continues from the current alpha.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class BackdropView : MonoBehaviour
{
    [SerializeField] private float _targetAlpha = 0.75f;
    [SerializeField] private float _duration = 0.25f;
    [SerializeField] private CanvasGroup _canvasGroup;

    private Tween _fadeTween;

    private void Awake()
    {
        _canvasGroup.alpha = 0f;
        _canvasGroup.blocksRaycasts = false;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        _fadeTween?.Kill();
        gameObject.SetActive(true);
        _canvasGroup.blocksRaycasts = true;
        // SetUpdate(true) runs the fade on unscaled time, so it still plays while timeScale is
        // zero.
        _fadeTween = _canvasGroup.DOFade(_targetAlpha, _duration).SetUpdate(true);
    }

    public void Hide()
    {
        _fadeTween?.Kill();
        _canvasGroup.blocksRaycasts = false;
        
        _fadeTween = _canvasGroup
            .DOFade(0f, _duration)
            .SetUpdate(true)
            .OnComplete(() => gameObject.SetActive(false));
    }
}
