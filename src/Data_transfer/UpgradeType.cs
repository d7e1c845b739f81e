using _Scripts.Player.Upgrade;
using _Scripts.Scriptable_Objects.Stats;
using _Scripts.UI.Overlays;
using UnityEngine;

namespace Data_transfer
{
    /// <summary>
    /// Unity stores enum fields as integers; reordering members remaps saved selections.
    /// </summary>
    public enum UpgradeType
    {
        SparkCapacity,
        Mobility,
        DrillingPower
    }
}
