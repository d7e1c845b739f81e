// Stand-in for DOTween (DG.Tweening): no registry serves it. Tweens advance in the player loop on
// scaled time, or unscaled after SetUpdate(true), each Ease with its own curve (OutQuad by default).
// A tween reads its start value when it first runs and is killed when done, when its linked
// GameObject is destroyed, or when its target object is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these eases exist here, starting with Linear as 0. DOTween's own Ease enum starts with
    /// Unset and has many more values, so the numbers differ.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InQuad, OutQuad, OutCubic, InQuart, OutQuart, InExpo, OutExpo, OutBack }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public class Tween
    {
        internal float duration, position;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, killed, done, started, nested;
        internal object target;
        internal GameObject link;
        internal TweenCallback onComplete;
        internal Action onEnd, onStart;
        internal Action<float> onRender;

        internal bool IsComplete => done || killed;

        /// <summary>Draws the tween at a local time; the start value is read the first time.</summary>
        internal virtual void Goto(float time)
        {
            if (!started)
            {
                started = true;
                onStart?.Invoke();
            }
            onRender?.Invoke(DOTween.Evaluate(ease, duration <= 0f ? 1f : Math.Min(1f, time / duration)));
        }

        internal void Advance(float dt)
        {
            position = Math.Min(duration, position + dt);
            Goto(position);
            if (position >= duration) Finish();
        }

        internal void Finish()
        {
            done = true;
            onComplete?.Invoke();
            if (!nested) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !done)
            {
                position = duration;
                Goto(duration);
                done = true;
                onComplete?.Invoke();
            }
            killed = true;
            DOTween.Active.Remove(this);
            var end = onEnd;
            onEnd = null;
            end?.Invoke();
        }

        internal virtual bool Targets(object obj) => target != null && target.Equals(obj);
    }

    public class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new();
        float _drawn = -1f;

        public Sequence Append(Tween tween)
        {
            tween.nested = true;
            DOTween.Active.Remove(tween);
            _items.Add((duration, tween, null));
            duration += tween.duration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add((duration, null, callback));
            return this;
        }

        internal override void Goto(float time)
        {
            foreach (var (at, tween, callback) in _items)
            {
                if (time < at || at <= _drawn && (tween == null || tween.done)) continue;
                if (callback != null) callback();
                else if (!tween.done)
                {
                    tween.Goto(Math.Min(time - at, tween.duration));
                    if (time - at >= tween.duration) tween.Finish();
                }
            }
            _drawn = time;
        }

        internal override bool Targets(object obj) => base.Targets(obj) || _items.Exists(i => i.tween != null && i.tween.Targets(obj));
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new();

        static DOTween() => PlayerLoop.OnUpdate += Update;

        static void Update()
        {
            foreach (var t in Active.ToArray())
            {
                if (t.killed) continue;
                if (t.link is not null && t.link == null || t.target is UnityEngine.Object o && o == null) t.Kill();
                else t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            Active.Add(tween);
            return tween;
        }

        internal static Tweener Make(object target, float duration, Action start, Action<float> render) =>
            Add(new Tweener { target = target, duration = duration, onStart = start, onRender = render });

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return Make(null, duration, () => from = getter(), e => setter(Mathf.LerpUnclamped(from, endValue, e)));
        }

        /// <summary>
        /// Matches tweens by target only. DOTween's Kill also matches an id given with SetId, which
        /// this stub lacks.
        /// </summary>
        public static int Kill(object target, bool complete = false)
        {
            var hits = Active.FindAll(t => t.Targets(target));
            foreach (var t in hits) t.Kill(complete);
            return hits.Count;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float back = 1.70158f;
            return ease switch
            {
                Ease.Linear => t,
                Ease.InSine => 1f - MathF.Cos(t * MathF.PI / 2f),
                Ease.OutSine => MathF.Sin(t * MathF.PI / 2f),
                Ease.InQuad => t * t,
                Ease.OutQuad => 1f - (1f - t) * (1f - t),
                Ease.OutCubic => 1f - MathF.Pow(1f - t, 3f),
                Ease.InQuart => t * t * t * t,
                Ease.OutQuart => 1f - MathF.Pow(1f - t, 4f),
                Ease.InExpo => t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f),
                Ease.OutExpo => t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t),
                Ease.OutBack => 1f + (back + 1f) * MathF.Pow(t - 1f, 3f) + back * MathF.Pow(t - 1f, 2f),
                _ => t
            };
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Make(target, duration, () => from = target.alpha, e => target.alpha = Mathf.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Make(target, duration, () => from = target.volume, e => target.volume = Mathf.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Make(target, duration, () => from = target.color.a,
                e => target.color = new Color(target.color.r, target.color.g, target.color.b, Mathf.LerpUnclamped(from, endValue, e)));
        }

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            Color from = default;
            return DOTween.Make(target, duration, () => from = target.backgroundColor, e => target.backgroundColor = Color.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return DOTween.Make(target, duration, () => from = target.position, e => target.position = Vector3.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return DOTween.Make(target, duration, () => from = target.localScale, e => target.localScale = Vector3.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Make(target, duration, () => from = target.localScale.x,
                e => target.localScale = new Vector3(Mathf.LerpUnclamped(from, endValue, e), target.localScale.y, target.localScale.z));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 from = default;
            return DOTween.Make(target, duration, () => from = target.anchoredPosition,
                e => target.anchoredPosition = Vector3.LerpUnclamped(from, endValue, e));
        }

        /// <summary>Swings the rotation toward the punch and back, the swings shrinking to rest at the start.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Quaternion from = default;
            var tween = DOTween.Make(target, duration, () => from = target.localRotation, null).SetEase(Ease.Linear);
            tween.onRender = t =>
            {
                float swing = MathF.Sin(t * vibrato * MathF.PI) * (1f - t);
                if (swing < 0f) swing *= elasticity;
                target.localRotation = from * Quaternion.Euler(punch * swing);
            };
            return tween;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
