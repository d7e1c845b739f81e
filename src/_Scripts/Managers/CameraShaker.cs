/*
 * Shakes the camera through a Cinemachine impulse source. Each call first sets the impulse
 * duration, then fires an impulse whose velocity points in a random 2D direction scaled by the
 * strength. The preset overload and the raw-value overload do the same work.
 */
using _Scripts.Configs;
using Unity.Cinemachine;
using UnityEngine;

namespace _Scripts.Managers
{
    public class CameraShaker
    {
        private readonly CinemachineImpulseSource _impulseSource;

        public CameraShaker(CinemachineImpulseSource impulseSource)
        {
            _impulseSource = impulseSource;
        }

        public void DoShake(CameraShakePreset preset)
        {
            _impulseSource.ImpulseDefinition.ImpulseDuration = preset.Duration;
            
            // Normalizing makes the direction unit length, so the impulse magnitude equals the
            // strength; for example, strength 0.5 gives a vector of length 0.5 at a random angle.
            _impulseSource.GenerateImpulse(Random.insideUnitCircle.normalized * preset.Strength);
        }

        public void DoShake(float duration, float strength)
        {
            _impulseSource.ImpulseDefinition.ImpulseDuration = duration;
            _impulseSource.GenerateImpulse(Random.insideUnitCircle.normalized * strength);
        }
    }
}
