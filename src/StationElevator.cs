/*
 * Moves a station along a horizontal rail under the drill and holds the drill in place while it is
 * docked. While undocked, Update follows the drill's x, clamped to the padded shaft bounds, using
 * SmoothDamp. When the drill enters the trigger, the station docks it and pulls it toward the dock
 * offset every frame. Release undocks the drill, disables the trigger so it cannot dock here
 * again, and raises OnDrillReleased. Initialize or UpdateBounds must set the limits first, since
 * both start at zero.
 */
using UnityEngine;
using VContainer;

public class StationElevator : MonoBehaviour
{
    [SerializeField] private float _edgePadding = 1f;
    [SerializeField] private float _smoothTime = 0.15f;
    [SerializeField] private float _maxSpeed = 15f;

    [Header("Docking")]
    [SerializeField] private Vector2 _dockOffset = new Vector2(0f, 0.6f);
    [SerializeField] private float _dockAlignSpeed = 10f;
    [SerializeField] private Collider2D _triggerCollider;
    [SerializeField] private LineRenderer _railLine;

    private float _minX;
    private float _maxX;
    private float _velocityX;
    private bool _isDocked;
    private DrillController _drill;

    public static event System.Action<StationElevator> OnDrillReleased;
    public static event System.Action<StationElevator> OnDrillDocked;

    [Inject]
    public void Construct(DrillController drill) 
    {
        _drill = drill;
    }

    public void Initialize(float shaftLeftX, float shaftRightX) 
    {
        // With a shaft from -5 to 5 and padding 1, the station moves between -4 and 4.
        _minX = shaftLeftX + _edgePadding;
        _maxX = shaftRightX - _edgePadding;

        // The rail line spans the full shaft width at the station's height, not the padded range.
        _railLine.useWorldSpace = true;
        _railLine.positionCount = 2;
        _railLine.SetPosition(0, new Vector3(shaftLeftX, transform.position.y, transform.position.z));
        _railLine.SetPosition(1, new Vector3(shaftRightX, transform.position.y, transform.position.z));
    }

    private void Update()
    {
        if (_isDocked)
        {
            var dockTarget = transform.position + (Vector3)_dockOffset;
            // MoveTowards covers at most _dockAlignSpeed units per second. At 10 units per second
            // and 60 frames per second, the drill closes about 0.17 units per frame.
            _drill.transform.position = Vector3.MoveTowards(
                _drill.transform.position,   
                dockTarget,
                _dockAlignSpeed * Time.deltaTime
            );
            return;
        }

        // The drill's x is clamped first, so the station stops at the padded edge even when the
        // drill goes further.
        float clampedTargetX = Mathf.Clamp(_drill.transform.position.x, _minX, _maxX);
        
        float smoothedX = Mathf.SmoothDamp(
            transform.position.x, 
            clampedTargetX, 
            ref _velocityX, 
            _smoothTime, 
            _maxSpeed
        );

        transform.position = new Vector3(
            smoothedX, 
            transform.position.y, 
            transform.position.z
        );
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Once docked, further trigger contacts are ignored until Release.
        if (_isDocked) return;

        if (other.TryGetComponent<DrillController>(out var drill))
        {
            _isDocked = true;
            drill.SetDocked(true);
            OnDrillDocked?.Invoke(this);            
        }
    }

    public void Release() 
    {
        _isDocked = false;
        _triggerCollider.enabled = false;

        _drill.SetDocked(false);            
        OnDrillReleased?.Invoke(this);
    }

    /// <summary>
    /// Unlike Initialize, this relies on the rail already having two positions.
    /// </summary>
    public void UpdateBounds(float shaftLeftX, float shaftRightX) 
    {
        _minX = shaftLeftX + _edgePadding;
        _maxX = shaftRightX - _edgePadding;

        _railLine.SetPosition(0, new Vector3(shaftLeftX, transform.position.y, transform.position.z));
        _railLine.SetPosition(1, new Vector3(shaftRightX, transform.position.y, transform.position.z));
    }
}
