/*
 * Tracks a purchase level for each upgrade type in the database, each starting at zero, and sells
 * the next level for gold through the currency service. Levels index into each config's level
 * list: the next cost reads the entry at the current level, while the bonus reads the entry one
 * below it. Subscribers to the upgrade event are notified only after gold has actually been spent
 * and the level raised.
 */
using System;
using System.Collections.Generic;
using Data_transfer;

public class UpgradeService
{
    public event Action<UpgradeType> OnUpgraded;

    private readonly CurrencyService _currencyService;
    private readonly Dictionary<UpgradeType, UpgradeConfig> _configs = new();
    private readonly Dictionary<UpgradeType, int> _levels = new();

    public UpgradeService(CurrencyService currencyService, UpgradeDatabase database)
    {
        _currencyService = currencyService;
        foreach (var upgrade in database.Upgrades)
        {
            _configs[upgrade.Type] = upgrade;
            _levels[upgrade.Type] = 0;
        }
    }

    public UpgradeConfig GetConfig(UpgradeType type) => _configs[type];
    public int GetLevel(UpgradeType type) => _levels[type];
    public bool IsMaxLevel(UpgradeType type) => _levels[type] >= _configs[type].MaxLevel;
    /// <summary>
    /// Example: at level 2 the cost comes from Levels[2], the third entry.
    /// </summary>
    public int GetNextCost(UpgradeType type) => _configs[type].Levels[_levels[type]].Cost;

    public float GetBonusValue(UpgradeType type)
    {
        var level = _levels[type];
        // Example: level 0 gives a bonus of 0; level 3 gives Levels[2].Value.
        return level == 0 ? 0f : _configs[type].Levels[level - 1].Value;
    }

    public bool CanUpgrade(UpgradeType type)
    {
        if (IsMaxLevel(type))
            return false;
        return _currencyService.Gold >= GetNextCost(type);
    }

    public bool TryUpgrade(UpgradeType type)
    {
        if (!CanUpgrade(type))
            return false;
        var cost = GetNextCost(type);
        if (!_currencyService.TrySpendGold(cost))
            return false;
        _levels[type]++;
        OnUpgraded?.Invoke(type);
        return true;
    }
}
