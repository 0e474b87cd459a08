// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Ease, SetEase and OnComplete; a tween is a plain object advanced each frame by TweenEngine.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        OutBack
    }

    public abstract class Tween
    {
        // OutQuad is DOTween's default ease.
        internal Ease easeType = Ease.OutQuad;
        internal object target;
        internal float duration;
        internal float elapsed;
        internal bool isComplete;
        internal TweenCallback onComplete;

        internal Tween()
        {
        }

        /// <summary>Applies the tween at eased progress e (1 is the end value).</summary>
        internal abstract void Apply(float e);

        internal void Advance(float dt)
        {
            elapsed += dt;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            Apply(t >= 1f ? 1f : EaseCurve.Evaluate(easeType, t));
            if (t >= 1f) Finish();
        }

        private void Finish()
        {
            isComplete = true;
            onComplete?.Invoke();
        }

        /// <summary>Jumps to the end value and ends the tween.</summary>
        internal void Complete()
        {
            if (isComplete) return;
            Apply(1f);
            Finish();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    /// <summary>A tween whose whole effect is one setter taking the eased progress.</summary>
    internal sealed class ProgressTweener : Tweener
    {
        private readonly Action<float> m_apply;

        internal ProgressTweener(object target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            m_apply = apply;
        }

        internal override void Apply(float e) { m_apply(e); }
    }

    internal static class EaseCurve
    {
        private const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    float u = t - 1f;
                    return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                default:
                    return t * (2f - t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        // Records the ease on the tween (read from the next frame on) and hands the tween back for chaining.
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.easeType = ease;
            }
            return t;
        }

        // Called once when the tween reaches its end, as DOTween's OnComplete.
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
