/*
 * Waits for the spark system's extinguished event, then shows the backdrop and slides in the
 * defeat panel. It subscribes in Start, so injection must have happened before Start, and it
 * unsubscribes in OnDestroy.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using VContainer;
using _Scripts.UI;

public class DefeatView : MonoBehaviour
{
    [SerializeField] private SlidingPanelView _panel;
    [SerializeField] private BackdropView _backdrop;

    private SparkSystem _sparkSystem;
    private bool _isShown;

    [Inject]
    public void Construct(SparkSystem sparkSystem)
    {
        _sparkSystem = sparkSystem;
    }

    private void Start()
    {
        _sparkSystem.OnExtinguished += Show;
    }

    private void OnDestroy()
    {
        _sparkSystem.OnExtinguished -= Show;
    }

    private void Show()
    {
        // This guard stops repeated extinguish events from replaying the panel animation.
        if (_isShown) return;
        _isShown = true;

        _backdrop.Show();
        _panel.gameObject.SetActive(true);
        _panel.ShowAsync().Forget();
    }
}
