/*
 * Shows a one-time victory panel with the run time and broken block count when the core ignites,
 * reading both from the injected run timer.
 */
using _Scripts.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using VContainer;

public class VictoryView : MonoBehaviour
{
    [SerializeField] private SlidingPanelView _panel;
    [SerializeField] private BackdropView _backdrop;
    [SerializeField] private TMP_Text _timeText;
    [SerializeField] private TMP_Text _blocksText;
    [SerializeField] private string _timePrefix   = "// time: ";
    [SerializeField] private string _blocksPrefix = "// blocks broken: ";

    private bool     _isShown;
    private RunTimer _runTimer;

    [Inject]
    public void Construct(RunTimer runTimer) => _runTimer = runTimer;

    private void Start() => EarthCore.OnCoreIgnited += Show;

    private void OnDestroy() => EarthCore.OnCoreIgnited -= Show;

    private void Show()
    {
        // The guard keeps repeated ignite events from rewriting the text or replaying the
        // slide-in.
        if (_isShown) return;
        _isShown = true;


        _timeText.text = _timePrefix + _runTimer.GetFormattedTime();
        _blocksText.text = $"{_blocksPrefix}{_runTimer.DestroyedBlocksCount}";

        // The panel object is activated before its show animation starts.
        _panel.gameObject.SetActive(true);
        _backdrop.Show();
        _panel.ShowAsync().Forget();
    }
}
