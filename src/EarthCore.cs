/*
 * Plays the final core-strike sequence. An outside call to BeginApproachSequence stops spark
 * decay, forces the drill straight down and raises the core camera's priority. Update then waits
 * until the drill falls to the slowdown height above the surface point and starts IgniteAsync
 * once. That sequence docks the drill and moves it by tweens through hover, windup and strike
 * positions, raising OnCoreStrike at contact. It then zooms, shakes, lights the core, rebounds the
 * drill and, after the light radius tween and a short pause, raises OnCoreIgnited.
 */
using _Scripts.Configs;
using _Scripts.Managers;
using Cysharp.Threading.Tasks;
using Unity.Cinemachine;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;

public class EarthCore : MonoBehaviour
{
    /// <summary>
    /// Static, so listeners subscribe without a reference to the instance; RunTimer stops its clock
    /// on OnCoreStrike.
    /// </summary>
    public static event Action OnCoreStrike;
    public static event Action OnCoreIgnited;

    [Header("Anchor Points & Camera")]
    [SerializeField] Transform _surfacePoint;
    [SerializeField] CinemachineCamera _coreCamera;
    /// <summary>
    /// Awake sets the priority to 0 so this camera stays idle, and the approach raises it to this
    /// value so Cinemachine switches to it.
    /// </summary>
    [SerializeField] int _activeCameraPriority = 20;

    [Header("Components")]
    [SerializeField] Light2D _coreLight;
    [SerializeField] ParticleSystem _igniteParticles;

    [Header("Camera Zoom FX")]
    [SerializeField] float _windupZoomFactor = 0.85f;
    [SerializeField] float _impactZoomFactor = 1.12f;
    [SerializeField] float _impactZoomDuration = 0.5f;

    [Header("Strike Choreography")]
    [SerializeField] float _approachSlowdownOffset = 3.5f;
    [SerializeField] float _approachDecelDuration = 0.6f;
    [SerializeField] float _hoverOffset = 1.5f;
    [SerializeField] float _pauseBeforeWindup = 0.4f;
    [SerializeField] float _windupDistance = 1.2f;
    [SerializeField] float _windupDuration = 0.45f;
    [SerializeField] float _lungeDuration = 0.12f;
    [SerializeField] float _reboundDuration = 0.45f;

    [Header("Light Settings")]
    [SerializeField] float _idleLightIntensity = 0.25f;
    [SerializeField] float _idleLightRadius = 2.5f;
    [SerializeField] float _ignitedLightIntensity = 4.5f;
    [SerializeField] float _ignitedLightRadius = 25f;
    [SerializeField] float _igniteDuration = 1.4f;

    [Header("FX")]
    [SerializeField] CameraShakePreset _windupShakePreset;
    [SerializeField] CameraShakePreset _igniteShakePreset;

    [SerializeField] string _windupSfx = "CoreWindup";
    [SerializeField] string _igniteSfx = "CoreIgnite";

    bool _isActivated;
    bool _isIgnited;
    float _baseOrthoSize;

    DrillController _drill;
    SparkSystem _sparkSystem;
    CameraShaker _cameraShaker;
    SfxPlayer _sfxPlayer;

    [Inject]
    public void Construct(
        DrillController drill,
        SparkSystem sparkSystem,
        CameraShaker cameraShaker,
        SfxPlayer sfxPlayer
    )
    {
        _drill = drill;
        _sparkSystem = sparkSystem;
        _cameraShaker = cameraShaker;
        _sfxPlayer = sfxPlayer;
    }

    void Awake()
    {
        // The base size is captured before any tween, so both zoom factors are relative to the
        // original size and do not compound.
        _baseOrthoSize = _coreCamera.Lens.OrthographicSize;
        _coreCamera.Priority = 0;

        _coreLight.intensity = _idleLightIntensity;
        _coreLight.pointLightOuterRadius = _idleLightRadius;
    }

    public void BeginApproachSequence()
    {
        if (_isActivated) return;
        _isActivated = true;

        // Docking the spark system stops its per-frame decay for the rest of the sequence.
        _sparkSystem.SetDocked(true);
        _drill.LockStraightDown();
        _coreCamera.Priority = _activeCameraPriority;
    }

    void Update()
    {
        // Runs only between activation and ignition; IgniteAsync sets _isIgnited before its first
        // await, so the sequence starts once.
        if (!_isActivated || _isIgnited) return;

        float slowdownY = _surfacePoint.position.y + _approachSlowdownOffset;
        if (_drill.transform.position.y <= slowdownY) IgniteAsync().Forget();
    }

    async UniTaskVoid IgniteAsync()
    {
        _isIgnited = true;
        // A docked drill has its velocity zeroed every physics step, so physics does not fight the
        // DOMove tweens.
        _drill.SetDocked(true);

        Transform drillTransform = _drill.transform;

        // The drill's x and z are taken once at the start, so every target sits directly below or
        // above that point.
        Vector3 hoverPos = new(drillTransform.position.x, _surfacePoint.position.y + _hoverOffset, drillTransform.position.z);
        Vector3 windupPos = hoverPos + Vector3.up * _windupDistance;
        Vector3 strikePos = new(drillTransform.position.x, _surfacePoint.position.y, drillTransform.position.z);

        await drillTransform.DOMove(hoverPos, _approachDecelDuration)
            .SetEase(Ease.OutCubic)
            .ToUniTask();

        await UniTask.Delay(TimeSpan.FromSeconds(_pauseBeforeWindup));

        _sfxPlayer.Play(_windupSfx, hoverPos);

        _cameraShaker.DoShake(_windupShakePreset);

        // The zoom is not awaited and runs alongside the windup move; it shares _windupDuration,
        // so it finishes before the impact zoom starts on the same lens.
        TweenZoom(_baseOrthoSize * _windupZoomFactor, _windupDuration, Ease.OutCubic);

        await drillTransform.DOMove(windupPos, _windupDuration)
            .SetEase(Ease.OutCubic)
            .ToUniTask();

        // InExpo starts slowly and accelerates hard into the surface for the strike.
        await drillTransform.DOMove(strikePos, _lungeDuration)
            .SetEase(Ease.InExpo)
            .ToUniTask();

        // Raised at the moment of contact, before the impact effects.
        OnCoreStrike?.Invoke();

        TweenZoom(_baseOrthoSize * _impactZoomFactor, _impactZoomDuration, Ease.OutExpo);

        _sfxPlayer.Play(_igniteSfx);

        _cameraShaker.DoShake(_igniteShakePreset);

        _igniteParticles.Play();

        // The intensity tween is not awaited; it shares the radius tween's duration and ease, so
        // awaiting the radius later covers both.
        DOTween.To(
                () => _coreLight.intensity,
                x => _coreLight.intensity = x,
                _ignitedLightIntensity,
                _igniteDuration
            )
            .SetEase(Ease.OutExpo);

        var radiusTween = DOTween.To(
                () => _coreLight.pointLightOuterRadius,
                x => _coreLight.pointLightOuterRadius = x,
                _ignitedLightRadius,
                _igniteDuration
            )
            .SetEase(Ease.OutExpo);

        // OutBack overshoots past the hover point and then settles back.
        await drillTransform.DOMove(hoverPos, _reboundDuration)
            .SetEase(Ease.OutBack)
            .ToUniTask();

        // Both light tweens began before the rebound, so this waits only for what is left; with a
        // rebound of 0.45 s and an ignite of 1.4 s that is about 0.95 s more.
        await radiusTween.ToUniTask();

        await UniTask.Delay(TimeSpan.FromSeconds(0.5f));

        OnCoreIgnited?.Invoke();
    }

    void TweenZoom(float targetSize, float duration, Ease ease)
    {
        DOTween.To(
                () => _coreCamera.Lens.OrthographicSize,
                x =>
                {
                    // Copies the lens settings, changes the size and writes the whole lens back to
                    // the camera.
                    var lens = _coreCamera.Lens;
                    lens.OrthographicSize = x;
                    _coreCamera.Lens = lens;
                },
                targetSize,
                duration
            )
            .SetEase(ease);
    }
}
