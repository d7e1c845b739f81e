/*
 * Shows one upgrade type as a row of level segments, a cost label and a buy button, all read from
 * the upgrade service. Initialize must be called first, because it supplies the service, hooks up
 * the button and draws the first state. OnBuyClicked only asks the service to upgrade, so the card
 * redraws only when Refresh is called.
 */
using System;
using Data_transfer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCardView : MonoBehaviour
{
    [field: SerializeField] public UpgradeType Type { get; private set; }

    [SerializeField] private Button _buyButton;
    [SerializeField] private TextMeshProUGUI _costText;
    [SerializeField] private Image[] _levelSegments;

    [Header("Colors")]
    [SerializeField] private Color _filledSegmentColor = new Color(0.55f, 0.78f, 0.25f);
    [SerializeField] private Color _emptySegmentColor = new Color(0.25f, 0.3f, 0.2f);
    [SerializeField] private Color _affordableTextColor = Color.white;
    [SerializeField] private Color _unaffordableTextColor = new Color(0.85f, 0.35f, 0.35f);

    private UpgradeService _upgradeService;

    public void Initialize(UpgradeService upgradeService) 
    {
        _upgradeService = upgradeService;
        _buyButton.onClick.AddListener(OnBuyClicked);
        Refresh();
    }

    private void OnDestroy() 
    {
        _buyButton.onClick.RemoveListener(OnBuyClicked);
    }

    public void Refresh() 
    {
        int currentLevel = _upgradeService.GetLevel(Type);
        
        for (int i = 0; i < _levelSegments.Length; i++) 
        {
            // Segments below the current level are filled, so level 2 fills indices 0 and 1. A
            // level above the segment count fills them all.
            _levelSegments[i].color = i < currentLevel ? _filledSegmentColor : _emptySegmentColor;
        }

        // At max level the card shows MAX and disables the button, and the cost is never looked
        // up.
        if (_upgradeService.IsMaxLevel(Type)) 
        {
            _costText.text = "MAX";
            _costText.color = _affordableTextColor;
            _buyButton.interactable = false;
            return;
        }

        int cost = _upgradeService.GetNextCost(Type);
        bool canAfford = _upgradeService.CanUpgrade(Type);

        _costText.text = cost.ToString();
        // The same affordability check tints the cost and enables the button, so the two always
        // agree.
        _costText.color = canAfford ? _affordableTextColor : _unaffordableTextColor;
        _buyButton.interactable = canAfford;
    }

    private void OnBuyClicked() 
    {
        _upgradeService.TryUpgrade(Type);
    }
}
