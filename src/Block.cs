/*
 * A destructible grid cell: Initialize assigns its config, hit points and optional resource
 * overlay, and TakeDamage subtracts hit points, spawns coloured hit particles and re-tints the
 * sprite. At zero hit points it shakes the camera, plays a sound, spawns break particles and
 * raises OnDestroyed, but it does not deactivate itself. Construct must have run before a break,
 * since Break uses both injected services.
 */
using _Scripts.Configs;
using _Scripts.Managers;
using System;
using UnityEngine;
using VContainer;

public class Block : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _baseRenderer;
    [SerializeField] private SpriteRenderer _resourceRenderer;
    [SerializeField] private ParticleSystem _hitParticlesPrefab;
    [SerializeField] private ParticleSystem _breakParticlesPrefab;
    [SerializeField] private CameraShakePreset _breakShakePreset;

    [SerializeField] private float _darkeningDelta = 0.18f;

    [SerializeField] private string _breakSfx = "BlockBreak";

    [SerializeField] private float _particleColorDelta = 0.15f;

    private int _currentHp;
    private Color _initialBaseColor;
    private SfxPlayer _sfxPlayer;
    private CameraShaker _cameraShaker;

    public BlockConfig BaseConfig { get; private set; }
    public ResourceConfig Resource { get; private set; }

    public event Action<Block> OnDestroyed;

    [Inject]
    public void Construct(SfxPlayer sfxPlayer, CameraShaker cameraShaker)
    {
        _sfxPlayer = sfxPlayer;
        _cameraShaker = cameraShaker;
    }

    private void Awake()
    {
        // Captured once, so a pooled block that is initialized again darkens from its original
        // colour rather than an already darkened one.
        _initialBaseColor = _baseRenderer.color;
    }

    public void Initialize(BlockConfig baseConfig, int maxHp, ResourceConfig resource = null)
    {
        BaseConfig = baseConfig;
        Resource = resource;
        _currentHp = maxHp;
        _baseRenderer.sprite = baseConfig.Sprite;

        if (resource != null)
        {
            _resourceRenderer.sprite = resource.OverlaySprite;
            _resourceRenderer.enabled = true;
        }
        else
        {
            _resourceRenderer.sprite = null;
            _resourceRenderer.enabled = false;
        }

        UpdateVisualState();
    }

    public void TakeDamage(int damage, Vector2 hitPoint, Vector2 hitNormal)
    {
        // Indestructible blocks ignore damage entirely: no hp change and no hit particles.
        if (BaseConfig.IsIndestructible)
            return;

        _currentHp -= damage;

        SpawnHitParticles(hitPoint, hitNormal);

        if (_currentHp <= 0)
        {
            Break();
        }
        else
        {
            UpdateVisualState();
        }
    }

    private void UpdateVisualState()
    {
        if (BaseConfig.IsIndestructible)
        {
            _baseRenderer.color = _initialBaseColor;
            return;
        }

        // Darkens by a factor of (1 - delta) per hit point above one. With delta 0.18, hp 1 gives
        // factor 1 (the original colour) and hp 3 gives 0.82² ≈ 0.67, so tougher blocks look
        // darker and lighten as they are hit.
        float darknessFactor = Mathf.Pow(1f - _darkeningDelta, _currentHp - 1);

        _baseRenderer.color = new Color(
            _initialBaseColor.r * darknessFactor,
            _initialBaseColor.g * darknessFactor,
            _initialBaseColor.b * darknessFactor,
            _initialBaseColor.a);
    }

    private void SpawnHitParticles(Vector2 position, Vector2 normal)
    {
        // LookRotation about the forward axis turns the object's up vector toward the surface
        // normal, so bursts point away from the hit face.
        var rotation = Quaternion.LookRotation(Vector3.forward, normal);
        var particles = Instantiate(_hitParticlesPrefab, position, rotation);
        ApplyColorRange(particles, BaseConfig.HitParticleColor, _particleColorDelta);
    }

    private void Break()
    {
        _cameraShaker.DoShake(_breakShakePreset);
        _sfxPlayer.Play(_breakSfx, transform.position);
        var particles = Instantiate(_breakParticlesPrefab, transform.position, Quaternion.identity);
        ApplyColorRange(particles, BaseConfig.BreakParticleColor, _particleColorDelta);
        OnDestroyed?.Invoke(this);
    }

    #region Particle Colors

    private void ApplyColorRange(ParticleSystem particles, Color baseColor, float delta)
    {
        // Keeps hue and saturation and spreads brightness by ±delta, clamped to 0..1. A base value
        // of 0.5 with delta 0.15 gives start colours between 0.35 and 0.65.
        Color.RGBToHSV(baseColor, out float h, out float s, out float v);
        var minColor = Color.HSVToRGB(h, s, Mathf.Clamp01(v - delta));
        var maxColor = Color.HSVToRGB(h, s, Mathf.Clamp01(v + delta));

        var main = particles.main;
        main.startColor = new ParticleSystem.MinMaxGradient(minColor, maxColor);
    }

    #endregion
}
