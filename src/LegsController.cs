/*
 * Coordinates two alternating groups of procedural legs for the shared body transform and step
 * curve. A leg may start a step only while no leg in the opposite group is moving.
 */
using UnityEngine;

public class LegsController : MonoBehaviour
{
    [SerializeField] ProceduralLeg[] groupA;
    [SerializeField] ProceduralLeg[] groupB;
    public Transform body;

    public AnimationCurve stepCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public bool enableGroundCheck = true;

    /// <summary>
    /// Legs in the same group may step together; a leg listed in both groups is decided by groupA,
    /// and a leg in neither group is logged and never steps.
    /// </summary>
    public bool CanGroupStep(ProceduralLeg leg)
    {
        if (LegIsInGroup(leg, groupA))
            return !AreAnyLegsMoving(groupB);

        if (LegIsInGroup(leg, groupB))
            return !AreAnyLegsMoving(groupA);

        Debug.LogWarning("Leg's group not specified!", leg);

        return false;
    }

    private bool LegIsInGroup(ProceduralLeg targetLeg, ProceduralLeg[] group)
    {
        foreach (ProceduralLeg leg in group)
        {
            if (leg == targetLeg)
                return true;
        }

        return false;
    }

    private bool AreAnyLegsMoving(ProceduralLeg[] legs)
    {
        foreach (ProceduralLeg leg in legs)
        {
            // Null entries are skipped, so empty slots never block the other group.
            if (leg != null && leg.isMoving)
                return true;
        }

        return false;
    }
}
