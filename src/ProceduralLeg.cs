/*
 * Keeps a leg's IK target planted at a world point while the body moves. When the body-relative
 * rest point drifts past a speed-scaled distance and LegsController allows this leg's group,
 * Update starts a coroutine. The coroutine arcs the target to a grip point snapped onto nearby
 * blocks. Between steps, LateUpdate pins the target to the planted point.
 */
using System.Collections;
using _Scripts.Managers;
using UnityEngine;
using VContainer;

public class ProceduralLeg : MonoBehaviour
{
    public bool isMoving { get; private set; }

    [Header("References")]
    [SerializeField] LegsController _legsController;
    [SerializeField] Transform _ikTarget;

    [Header("Leg Settings")]
    [SerializeField] float _maxStepDistance = 0.4f;
    [SerializeField] float _speedStepMultiplier = 1.3f;
    [SerializeField] float _stepTime = 0.06f;

    [Header("Wall Grip")]
    [SerializeField] LayerMask _blockLayer;
    [SerializeField] float _gripSearchRadius = 0.35f;

    [Header("SFX")]
    [SerializeField] string _stepSfx;
    [SerializeField] string _legMoveSfx;

    Rigidbody2D _rb;
    Vector3 _localRestOffset;
    Vector3 _plantedWorldPos;

    SfxPlayer _sfxPlayer;

    [Inject]
    public void Construct(SfxPlayer sfxPlayer)
    {
        _sfxPlayer = sfxPlayer;
    }

    void Start()
    {
        // The rest offset is stored in the body's local space, so the rest point follows the
        // body's movement and rotation.
        _localRestOffset = _legsController.body.InverseTransformPoint(_ikTarget.position);
        _rb = _legsController.body.GetComponentInParent<Rigidbody2D>();

        _plantedWorldPos = _ikTarget.position;
    }

    void Update()
    {
        if (!CanMove()) return;

        Vector3 currentPos = _plantedWorldPos;
        Vector3 gripTarget = FindGripPosition();

        // StartCoroutine runs the coroutine until its first yield, so isMoving is already true
        // before this Update returns and CanMove blocks a second step.
        StartCoroutine(Co_Step(currentPos, gripTarget));
    }

    void LateUpdate()
    {
        // Runs after Update and re-pins the foot each frame, so it stays fixed in the world while
        // the body moves.
        if (!isMoving)
            _ikTarget.position = _plantedWorldPos;
    }

    IEnumerator Co_Step(Vector3 currentPos, Vector3 targetPos)
    {
        _sfxPlayer.Play(_legMoveSfx, _ikTarget.position);

        isMoving = true;
        float timePassed = 0f;

        while (timePassed < _stepTime)
        {
            float t = timePassed / _stepTime;
            float curveT = _legsController.stepCurve.Evaluate(t);

            Vector3 pos = Vector3.Lerp(currentPos, targetPos, curveT);
            // The sine arc is 0 at both ends of the step and peaks at 1 in the middle.
            float nudgeArc = Mathf.Sin(curveT * Mathf.PI);

            Vector3 outward = (_legsController.body.position - pos).normalized;

            // Shifts the foot toward the body's position by up to 0.4 units at mid-step, then back
            // to the straight path.
            pos += outward * (nudgeArc * 0.4f);

            _ikTarget.position = pos;

            // With _stepTime 0.06 at 60 fps (about 0.0167 s per frame) a step lasts about four
            // frames; the line after the loop snaps the target exactly.
            timePassed += Time.deltaTime;

            yield return null;
        }

        _ikTarget.position = targetPos;
        _plantedWorldPos = targetPos;
        isMoving = false;

        _sfxPlayer.Play(_stepSfx, _ikTarget.position);
    }

    Vector3 FindGripPosition()
    {
        Vector2 root = transform.position;
        Vector2 candidate = RestPosition();

        // The rest point is pulled to the nearest surface of a block within the search radius;
        // with no block nearby it stays where it is, even in open air.
        Collider2D overlap = Physics2D.OverlapCircle(candidate, _gripSearchRadius, _blockLayer);
        Vector2 pullTo = overlap != null
            ? overlap.ClosestPoint(candidate)
            : candidate;

        // A linecast from the leg root stops at the first block in the way, so the target never
        // lands beyond an intervening block.
        RaycastHit2D hit = Physics2D.Linecast(root, pullTo, _blockLayer);
        Vector2 final = hit.collider != null ? hit.point : pullTo;

        return new Vector3(final.x, final.y, _ikTarget.position.z);
    }

    Vector3 RestPosition()
    {
        return _legsController.body.TransformPoint(_localRestOffset);
    }

    bool ShouldMove()
    {
        float dist = Vector3.Distance(_plantedWorldPos, RestPosition());
        // The step distance grows with body speed: 0.4 + 5 × 1.3 gives 6.9 at a speed of 5.
        float threshold = _maxStepDistance + _rb.linearVelocity.magnitude * _speedStepMultiplier;

        return dist > threshold;
    }

    bool CanMove()
    {
        return ShouldMove() && !isMoving && _legsController.CanGroupStep(this);
    }
}
