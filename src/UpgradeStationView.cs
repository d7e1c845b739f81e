/*
 * Shows the upgrade shop when an elevator docks a drill, keeps the gold label and each upgrade
 * card current, and releases that elevator once the player proceeds. Services arrive through
 * injection; Start then sets up the cards and subscribes to docking, upgrade and gold events, and
 * OnDestroy removes each of those subscriptions. The closing flag stops repeated proceed clicks
 * from starting a second close while the hide animation runs.
 */
using System;
using _Scripts.UI;
using Cysharp.Threading.Tasks;
using Data_transfer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class UpgradeStationView : MonoBehaviour
{
    [SerializeField] private SlidingPanelView _panel;
    [SerializeField] private BackdropView _backdrop;
    [SerializeField] private TextMeshProUGUI _goldText;
    [SerializeField] private Button _proceedButton;
    [SerializeField] private UpgradeCardView[] _cards;


    private UpgradeService _upgradeService;
    private CurrencyService _currencyService;
    private StationElevator _currentElevator;
    private bool _isClosing;

    [Inject]
    public void Construct(UpgradeService upgradeService, CurrencyService currencyService)
    {
        _upgradeService = upgradeService;
        _currencyService = currencyService;
    }

    private void Start()
    {
        // Cards receive the service that Construct stored.
        foreach (var card in _cards) card.Initialize(_upgradeService);
        _proceedButton.onClick.AddListener(OnProceedClicked);
        StationElevator.OnDrillDocked += Open;
        _upgradeService.OnUpgraded += HandleUpgraded;
        _currencyService.OnGoldChanged += HandleGoldChanged;
    }

    private void OnDestroy()
    {
        _proceedButton.onClick.RemoveListener(OnProceedClicked);
        StationElevator.OnDrillDocked -= Open;
        _upgradeService.OnUpgraded -= HandleUpgraded;
        _currencyService.OnGoldChanged -= HandleGoldChanged;
    }

    private void Open(StationElevator elevator)
    {
        // Resetting the flag lets a later docking be closed again after an earlier close.
        _isClosing = false;
        _currentElevator = elevator;
        RefreshAll();
        _panel.gameObject.SetActive(true);
        _backdrop.Show();
        _panel.ShowAsync().Forget();
    }

    private void OnProceedClicked()
    {
        if (_isClosing) return;
        CloseAsync().Forget();
    }

    private async UniTaskVoid CloseAsync()
    {
        _isClosing = true;
        _backdrop.Hide();
        await _panel.HideAsync();
        // The elevator is released only after the panel has finished hiding.
        _currentElevator.Release();
        _currentElevator = null;
    }

    private void HandleUpgraded(UpgradeType _) => RefreshAll();
    private void HandleGoldChanged(int _) => RefreshAll();

    /// <summary>
    /// Runs on open and after every upgrade or gold change.
    /// </summary>
    private void RefreshAll()
    {
        _goldText.text = _currencyService.Gold.ToString();
        foreach (var card in _cards) card.Refresh();
    }
}
