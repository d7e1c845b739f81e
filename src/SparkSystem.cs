/*
 * Tracks the drill's spark charge and drives its light from it. The target charge is the logical
 * value; the current charge is the displayed one, which eases up toward it in Update. Decay lowers
 * both values at once while the drill is undocked, and gains raise only the target. The light and
 * OnChargeChanged follow current divided by max. When the target reaches zero, OnExtinguished
 * fires and the system stops until RestoreFullCharge, which docking at the station calls.
 */
using System;
using Data_transfer;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;
using _Scripts.Managers;

public class SparkSystem : MonoBehaviour
{
    public event Action OnExtinguished;
    public event Action<float> OnChargeChanged;

    [SerializeField] SparkConfig _config;
    [SerializeField] Light2D _sparkLight;

    [SerializeField] float _fillSmoothSpeed = 8f;
    [SerializeField] string _sparkAddSfx = "SparkAdd";

    /// <summary>
    /// Recomputed on each read, so a capacity upgrade changes the max and the normalized value at
    /// once.
    /// </summary>
    float MaxCharge => _config.MaxCharge + _upgradeService.GetBonusValue(UpgradeType.SparkCapacity);
    /// <summary>
    /// Based on the displayed current charge, not the target.
    /// </summary>
    public float ChargeNormalized => _currentCharge / MaxCharge;

    float _currentCharge;
    float _targetCharge;
    bool _isExtinguished;
    bool _isDocked;

    UpgradeService _upgradeService;
    SfxPlayer _sfxPlayer;

    [Inject]
    public void Construct(UpgradeService upgradeService, SfxPlayer sfxPlayer)
    {
        _sfxPlayer = sfxPlayer;
        _upgradeService = upgradeService;
    }

    void Start()
    {
        _currentCharge = MaxCharge;
        _targetCharge = MaxCharge;

        UpdateState();

        _upgradeService.OnUpgraded += HandleUpgraded;

        StationElevator.OnDrillDocked += HandleDocked;
        StationElevator.OnDrillReleased += HandleReleased;
    }

    void OnDestroy()
    {
        _upgradeService.OnUpgraded -= HandleUpgraded;

        StationElevator.OnDrillDocked -= HandleDocked;
        StationElevator.OnDrillReleased -= HandleReleased;
    }

    void Update()
    {
        // Once extinguished, both decay and the upward fill stop.
        if (_isExtinguished) return;

        if (!_isDocked)
            Consume(_config.DecayPerSecond * Time.deltaTime);

        if (_currentCharge < _targetCharge)
        {
            // Each frame closes a fraction of the gap, 8 × 0.016 ≈ 0.128 at 60 fps, and the
            // current charge snaps to the target within 0.05.
            _currentCharge = Mathf.Lerp(
                _currentCharge,
                _targetCharge,
                _fillSmoothSpeed * Time.deltaTime);

            if (Mathf.Abs(_targetCharge - _currentCharge) < 0.05f)
                _currentCharge = _targetCharge;

            UpdateState();
        }
    }

    public void AddCharge(float amount)
    {
        if (_isExtinguished) return;

        // Clamped to the max, and the sound still plays when the charge is already full.
        _targetCharge = Mathf.Clamp(_targetCharge + amount, 0, MaxCharge);
        _sfxPlayer.Play(_sparkAddSfx);
    }

    public void Consume(float amount)
    {
        if (_isExtinguished) return;

        _targetCharge = Mathf.Max(0f, _targetCharge - amount);
        // Both values drop by the same amount, so any pending gain still fills in afterward.
        _currentCharge = Mathf.Max(0f, _currentCharge - amount);
        UpdateState();

        // OnExtinguished fires once, because Consume returns early once _isExtinguished is set.
        if (_targetCharge <= 0)
        {
            _isExtinguished = true;
            OnExtinguished?.Invoke();
        }
    }

    public void SetDocked(bool docked)
    {
        _isDocked = docked;
    }

    public void RestoreFullCharge()
    {
        // The flag is cleared first so that Update resumes; only the target is set, and the
        // current charge refills gradually.
        _isExtinguished = false;
        _targetCharge = MaxCharge;
    }

    void HandleDocked(StationElevator _)
    {
        _isDocked = true;
        // Docking both stops decay and refills the charge.
        RestoreFullCharge();
    }

    void HandleReleased(StationElevator _)
    {
        _isDocked = false;
    }

    void HandleUpgraded(UpgradeType type)
    {
        if (type != UpgradeType.SparkCapacity)
            return;

        // A capacity upgrade refills the target to the new max.
        _targetCharge = MaxCharge;
    }

    void UpdateState()
    {
        float t = ChargeNormalized;

        // At t 0 the light uses the configured minimums and at t 1 the maximums.
        _sparkLight.pointLightOuterRadius = Mathf.Lerp(_config.MinLightRadius, _config.MaxLightRadius, t);
        _sparkLight.intensity = Mathf.Lerp(_config.MinLightIntensity, _config.MaxLightIntensity, t);

        OnChargeChanged?.Invoke(t);
    }
}
