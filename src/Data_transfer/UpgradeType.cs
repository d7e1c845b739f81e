/*
 * Names the three upgrade kinds an upgrade value can select.
 */
using UnityEngine;

namespace Data_transfer
{
    public enum UpgradeType
    {
        SparkCapacity,
        Mobility,
        DrillingPower
    }
}
