// Stand-in for Cinemachine: no registry serves it, and cameras are not rendered, so the camera holds
// its lens and priority and the impulse source records each impulse for the host to print.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float ImpulseDuration = 0.2f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition ImpulseDefinition = new();
        public readonly List<(Vector3 velocity, float duration)> Impulses = new();
        public void GenerateImpulse(Vector3 velocity) => Impulses.Add((velocity, ImpulseDefinition.ImpulseDuration));
    }

    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens;
        public int Priority;
    }
}
