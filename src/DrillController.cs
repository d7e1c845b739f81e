/*
 * Drives the drill body from keyboard input and physics. Each frame, Update reads the keys into a
 * movement direction (left, right or down) and a grip flag. Each physics step, FixedUpdate turns
 * that direction into Rigidbody2D velocity, using config speed plus the upgrade bonus. A head-on
 * hit on a Block shakes the camera, plays a sound, deals damage and starts a recoil that replaces
 * normal movement until its timer runs out. Docking zeroes velocity and stops input reading; it is
 * set from outside or when the spark system reports it is extinguished.
 */
using _Scripts.Configs;
using _Scripts.Managers;
using Data_transfer;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;

[RequireComponent(typeof(Rigidbody2D))]
public class DrillController: MonoBehaviour
{
    /// <summary>
    /// A contact counts as a hit only when its normal lies within about 46 degrees of the reversed
    /// movement direction, since arccos(0.7) is roughly 45.6 degrees; glancing and side contacts
    /// deal no damage.
    /// </summary>
    const float _diagonalDotThreshold = 0.7f;

    public bool IsGripping { get; private set; }

    [SerializeField] DrillConfig _config;
    [SerializeField] Rigidbody2D _rb;
    [SerializeField] Transform _visualRoot;
    [SerializeField] CameraShakePreset _hitShakePreset;

    [Header("FX")]
    [SerializeField] string _hitSfx = "BlockHit";

    /// <summary>
    /// Recomputed on every read, so an upgrade bought mid-run takes effect on the next FixedUpdate;
    /// for example MoveSpeed 5 with a mobility bonus of 1.5 gives 6.5.
    /// </summary>
    float CurrentMoveSpeed => _config.MoveSpeed + _upgradeService.GetBonusValue(UpgradeType.Mobility);
    /// <summary>
    /// The bonus is rounded before it is added to base damage; for example Damage 3 with a bonus of
    /// 1.4 rounds to 1 and gives 4.
    /// </summary>
    int CurrentDamage => _config.Damage + Mathf.RoundToInt(_upgradeService.GetBonusValue(UpgradeType.DrillingPower));

    /// <summary>
    /// Only ever (-1,0), (1,0) or down; it starts as down, so the drill digs before any key is
    /// pressed.
    /// </summary>
    Vector2 _moveDirection = Vector2.down;
    Vector2 _recoilDirection;
    float _recoilTimer;
    bool _isDocked;
    bool _isInputLocked;

    SfxPlayer _sfxPlayer;
    UpgradeService _upgradeService;
    CameraShaker _cameraShaker;
    SparkSystem _sparkSystem;

    [Inject]
    public void Construct(
        SfxPlayer sfxPlayer,
        UpgradeService upgradeService,
        CameraShaker cameraShaker,
        SparkSystem sparkSystem
    )
    {
        _sfxPlayer = sfxPlayer;
        _upgradeService = upgradeService;
        _cameraShaker = cameraShaker;
        _sparkSystem = sparkSystem;
    }

    void Start()
    {
        // Running out of spark docks the drill, which halts it in place.
        _sparkSystem.OnExtinguished += HandleExtinguished;
    }

    void OnDestroy()
    {
        _sparkSystem.OnExtinguished -= HandleExtinguished;
    }

    /// <summary>
    /// Undocking only clears the flag, while docking also cancels recoil, grip and velocity so the
    /// drill restarts straight down when released.
    /// </summary>
    public void SetDocked(bool docked)
    {
        _isDocked = docked;

        if (!docked)
            return;

        _recoilTimer = 0f;
        IsGripping = false;
        _moveDirection = Vector2.down;
        _rb.linearVelocity = Vector2.zero;
    }

    /// <summary>
    /// Sets the flag that Update checks, so ReadInput no longer overwrites the direction or the
    /// grip while the drill is forced downward.
    /// </summary>
    public void LockStraightDown()
    {
        _isInputLocked = true;
        IsGripping = false;
        _moveDirection = Vector2.down;
    }

    void Update()
    {
        if (!_isDocked && !_isInputLocked)
            ReadInput();

        UpdateVisualRotation();
    }

    void FixedUpdate()
    {
        // Docked takes priority over recoil, and recoil takes priority over normal movement.
        if (_isDocked)
        {
            _rb.linearVelocity = Vector2.zero;
            return;
        }

        if (_recoilTimer > 0f)
        {
            ApplyRecoilMovement();
            return;
        }

        float speed = CurrentMoveSpeed;
        // Grip slows only straight-down travel; for example speed 6 and GripSpeedMultiplier 0.5
        // give 3, but holding a side key ignores grip.
        bool useGripSpeed = IsGripping && _moveDirection.x == 0f;
        float appliedSpeed = useGripSpeed ? speed * _config.GripSpeedMultiplier : speed;

        _rb.linearVelocity = _moveDirection * appliedSpeed;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (_isDocked) return;
        if (!collision.gameObject.TryGetComponent<Block>(out var block)) return;

        // Only the first contact point decides the hit and where damage is applied.
        ContactPoint2D contact = collision.GetContact(0);

        // Moving down, -_moveDirection is (0,1): a block top with normal (0,1) gives a dot of 1
        // and counts, while a side wall with normal (1,0) gives 0 and is ignored.
        float dot = Vector2.Dot(contact.normal, -_moveDirection);
        if (dot < _diagonalDotThreshold) return;

        _cameraShaker.DoShake(_hitShakePreset);
        _sfxPlayer.Play(_hitSfx, transform.position);

        block.TakeDamage(CurrentDamage, contact.point, contact.normal);

        StartRecoil();
    }

    void HandleExtinguished()
    {
        SetDocked(true);
    }

    void ReadInput()
    {
        var kb = Keyboard.current;

        float horizontal = 0f;

        if (kb.aKey.isPressed || kb.leftArrowKey.isPressed)
            horizontal -= 1f;

        if (kb.dKey.isPressed || kb.rightArrowKey.isPressed)
            horizontal += 1f;

        // Grip is read every frame even while a side key is held, but FixedUpdate applies it only
        // when moving down.
        IsGripping = kb.wKey.isPressed || kb.upArrowKey.isPressed;

        // Pressing left and right together sums to zero, so the drill falls back to moving down.
        _moveDirection = horizontal != 0f
            ? new Vector2(horizontal, 0f)
            : Vector2.down;
    }

    void StartRecoil()
    {
        _recoilTimer = _config.RecoilDuration;
        // The recoil pushes opposite to the travel direction at the moment of impact.
        _recoilDirection = -_moveDirection;
    }

    void ApplyRecoilMovement()
    {
        _recoilTimer -= Time.fixedDeltaTime;
        // On the last step the timer can drop below zero; the clamp keeps the factor at 0, and
        // once the timer is not positive FixedUpdate returns to normal movement.
        float normalizedTime = Mathf.Clamp01(_recoilTimer / _config.RecoilDuration);

        // The falloff is quadratic: at half the duration the normalized time is 0.5, giving 0.25
        // of RecoilSpeed.
        float recoilForce = _config.RecoilSpeed * (normalizedTime * normalizedTime);
        _rb.linearVelocity = _recoilDirection * recoilForce;
    }

    void UpdateVisualRotation()
    {
        float targetAngle = _moveDirection.x switch
        {
            < 0f => -90f,
            > 0f => 90f,
            _ => 0f
        };

        // localEulerAngles.z reads in 0 to 360, so -90 comes back as 270; LerpAngle takes the
        // short way around, and its clamped factor snaps to the target once RotationSpeed times
        // deltaTime reaches 1.
        float currentAngle = Mathf.LerpAngle(
            _visualRoot.localEulerAngles.z,
            targetAngle,
            _config.RotationSpeed * Time.deltaTime
        );

        _visualRoot.localRotation = Quaternion.Euler(0f, 0f, currentAngle);
    }
}
