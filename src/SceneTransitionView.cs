/*
 * Drives a full-screen fader. It starts opaque, clears when the scene starts, and turns opaque
 * again before reloading the active scene. A reload comes from the R key or from
 * ReloadCurrentScene, and _isTransitioning ignores further requests once one has begun.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class SceneTransitionView : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _fadeInDuration = 0.5f;
    [SerializeField] private float _fadeOutDuration = 0.35f;

    private bool _isTransitioning;

    private void Awake()
    {
        // Starting at full alpha hides the first frame until FadeInAsync clears it.
        _canvasGroup.alpha = 1f;
    }

    private void Start()
    {
        FadeInAsync().Forget();
    }

    private void Update()
    {
        if (_isTransitioning) return;
        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard.rKey.wasPressedThisFrame)
        {
            ReloadCurrentScene().Forget();
        }
    }

    public async UniTaskVoid ReloadCurrentScene()
    {
        if (_isTransitioning) return;
        _isTransitioning = true;

        // The fade runs on unscaled time, so a paused game still fades out. The scene loads only
        // after the screen is fully covered.
        await _canvasGroup
            .DOFade(1f, _fadeOutDuration)
            .SetEase(Ease.InQuad)
            .SetUpdate(true)
            .ToUniTask();

        var activeScene = SceneManager.GetActiveScene();
        // Reloading by build index restarts the scene that is currently active.
        SceneManager.LoadScene(activeScene.buildIndex);
    }

    private async UniTaskVoid FadeInAsync()
    {
        await _canvasGroup.DOFade(0f, _fadeInDuration)
            .SetEase(Ease.InSine)
            .SetUpdate(true)
            .ToUniTask();
    }
}
