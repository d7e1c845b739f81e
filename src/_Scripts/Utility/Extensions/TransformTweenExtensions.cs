/*
 * DOTween helpers that scale, flip, fold and punch-rotate a Transform. Each returns its tween
 * linked to the target's GameObject, so DOTween kills it when that object is destroyed. The pop
 * effects remember each transform's first-seen scale or rotation and reset to it before animating,
 * so repeated pops never drift. Most other helpers complete running tweens first and start from
 * the transform's current values.
 */
using System;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;

namespace _Scripts.Utility.Extensions
{
    public static class TransformTweenExtensions
    {
        /// <summary>
        /// ConditionalWeakTable keys on the Transform reference without keeping it alive, so a
        /// cached value lives only as long as its transform.
        /// </summary>
        private static readonly ConditionalWeakTable<Transform, ScaleCache> _initialScales = new();
        private static readonly ConditionalWeakTable<Transform, RotationCache> _initialRotations = new();

        /// <summary>
        /// The value is a wrapper class because ConditionalWeakTable only accepts reference-type
        /// values.
        /// </summary>
        private class ScaleCache
        {
            public readonly Vector3 InitialScale;
            public ScaleCache(Vector3 scale) => InitialScale = scale;
        }
        
        private class RotationCache
        {
            public readonly Quaternion InitialRotation;
            public RotationCache(Quaternion rotation) => InitialRotation = rotation;
        }
        
        public static Tween DoScalePop(
            this Transform target,
            float scaleMult = 1.3f,
            float inTime = 0.07f,
            float outTime = 0.5f)
        {
            // GetValue creates the cache only on the first pop, so it records the scale from
            // before any pop. Later calls reuse that scale even if the transform was rescaled
            // elsewhere since.
            Vector3 startScale = _initialScales.GetValue(target, (Transform t) => new ScaleCache(t.localScale)).InitialScale;
            // Killing without completing, then snapping to the cached scale, makes a pop
            // interrupted at its peak restart from the base size instead of compounding.
            target.DOKill();
            target.localScale = startScale;
            
            // Example: a start scale of (1,1,1) with the default multiplier of 1.3 peaks at
            // (1.3,1.3,1.3) after 0.07s, then eases back over 0.5s.
            Vector3 peakScale = startScale * scaleMult;

            return DOTween.Sequence()
                .Append(target.DOScale(peakScale, inTime).SetEase(Ease.OutQuad))
                .Append(target.DOScale(startScale, outTime).SetEase(Ease.InQuad))
                .SetLink(target.gameObject);
        }
        
        public static Tween DoScaleIn(
            this Transform target,
            float time = 0.5f,
            Ease ease = Ease.OutQuart)
        {
            // Completing first means localScale already holds the end value of any prior tween,
            // and that value becomes the size to grow to from zero.
            target.DOKill(true);
            Vector3 targetScale = target.localScale;
            target.localScale = Vector3.zero;
            
            return target
                .DOScale(targetScale, time)
                .SetEase(ease)
                .SetLink(target.gameObject);
        }

        public static Tween DoScaleOut(
            this Transform target,
            float time = 0.5f,
            Ease ease = Ease.OutQuart)
        {
            target.DOKill(true);
            
            return target
                .DOScale(Vector3.zero, time)
                .SetEase(ease)
                .SetLink(target.gameObject);
        }

        public static Tween DoFlipX(
            this Transform target,
            Action onHalfway,
            float time = 0.4f,
            Ease easeIn = Ease.InQuad,
            Ease easeOut = Ease.OutBack)
        {
            // Each half gets half the time; the default 0.4s gives 0.2s to shrink X to 0 and 0.2s
            // to grow it back to 1.
            float half = time * 0.5f;

            return DOTween.Sequence()
                .Append(target.DOScaleX(0f, half).SetEase(easeIn))
                .AppendCallback(() => { if (target != null) onHalfway?.Invoke(); })
                .Append(target.DOScaleX(1f, half).SetEase(easeOut))
                .SetTarget(target)
                .SetLink(target.gameObject);
        }
        
        public static Tween DoRotationPop(
            this Transform target,
            float angle = 16f,
            float time = 0.22f,
            int vibrato = 12,
            float elasticity = 0.5f)
        {
            // As with the scale pop, the rotation from before the first pop is cached; killing the
            // tween and resetting to it stops repeated punches from accumulating.
            Quaternion startRot = _initialRotations.GetValue(target, (Transform t) => new RotationCache(t.localRotation)).InitialRotation;
            target.DOKill();
            target.localRotation = startRot;
            
            // The Y range is half that of X and Z; angle 16 gives X and Z in [-16,16] and Y in
            // [-8,8] degrees.
            Vector3 punchDirection = new Vector3(
                UnityEngine.Random.Range(-angle, angle),
                UnityEngine.Random.Range(-angle * 0.5f, angle * 0.5f),
                UnityEngine.Random.Range(-angle, angle)
            );

            return target
                .DOPunchRotation(punchDirection, time, vibrato, elasticity)
                .SetLink(target.gameObject);
        }
        
        public static Tween DoUnfoldX(
            this Transform target,
            float targetScaleX = 1f,
            float time = 0.4f,
            Ease ease = Ease.OutBack)
        {
            // Completing first and then collapsing X to 0 while keeping Y and Z means the unfold
            // always runs from zero width to targetScaleX.
            target.DOKill(true);
            
            Vector3 originalScale = target.localScale;
            target.localScale = new Vector3(0f, originalScale.y, originalScale.z);
            
            return target
                .DOScaleX(targetScaleX, time)
                .SetEase(ease)
                .SetLink(target.gameObject);
        }

        public static Tween DoFoldX(
            this Transform target,
            float time = 0.3f,
            Ease ease = Ease.InQuart)
        {
            // Completing first lets the fold start from the end scale of any tween that was
            // running.
            target.DOKill(true);
            
            return target
                .DOScaleX(0f, time)
                .SetEase(ease)
                .SetLink(target.gameObject);
        }
    }
}
