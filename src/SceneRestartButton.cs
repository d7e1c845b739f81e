/*
 * Restarts the scene through the injected transition view when its button is clicked. The button
 * is disabled first so it cannot be clicked twice.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class SceneRestartButton : MonoBehaviour
{
    [SerializeField] private Button _button;
    private SceneTransitionView _sceneTransition;

    [Inject]
    public void Construct(SceneTransitionView sceneTransition) => _sceneTransition = sceneTransition;

    private void Start() => _button.onClick.AddListener(HandleClick);
    private void OnDestroy() => _button.onClick.RemoveListener(HandleClick);
    private void HandleClick()
    {
        _button.interactable = false;
        // The transition view ignores the call if a reload is already under way.
        _sceneTransition.ReloadCurrentScene().Forget();
    }
}
