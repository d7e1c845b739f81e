/*
 * Plays a click sound through the injected SFX player for every Button under this object. The
 * buttons, inactive ones included, are gathered once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using _Scripts.Managers;

public class UiButtonAudioHandler : MonoBehaviour
{
    [SerializeField] private string _clickSfx = "ButtonClick";

    private Button[] _buttons;
    private SfxPlayer _sfxPlayer;

    [Inject]
    public void Construct(SfxPlayer sfxPlayer) => _sfxPlayer = sfxPlayer;

    private void Start()
    {
        _buttons = GetComponentsInChildren<Button>(true);
        foreach (var button in _buttons)
            button.onClick.AddListener(PlayClickSound);
    }

    private void OnDestroy()
    {
        // _buttons is still null if Start never ran, and children that were already destroyed are
        // skipped.
        if (_buttons == null) return;
        foreach (var button in _buttons)
            if (button != null) button.onClick.RemoveListener(PlayClickSound);
    }

    /// <summary>
    /// The same named clip plays for every button.
    /// </summary>
    private void PlayClickSound() => _sfxPlayer.Play(_clickSfx, 1f);
}
