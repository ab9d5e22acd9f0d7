// Stand-in for DOTween (DG.Tweening): the tweens, settings and shortcuts src/ calls. Tweens run on the frame loop
// (Time.deltaTime) from a hidden DontDestroyOnLoad runner made on first use; values follow the ease. As DOTween's
// safe mode, a tween whose target is destroyed, or whose setter or callback throws, is killed.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, OutQuad, InBack, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, waited, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Func<float, float> curve;
        internal bool started, playing = true, killed;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal Action begin;
        internal Action<float> apply;

        internal void Step(float dt)
        {
            if (target is Object o && o == null) { killed = true; return; }
            if (!playing || killed) return;
            try
            {
                if (waited < delay) { waited += dt; if (waited < delay) return; dt = waited - delay; }
                if (!started) { started = true; begin(); onStart?.Invoke(); }
                elapsed += dt;
                float t = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
                apply(curve != null ? curve(t) : Eased(ease, t));
                onUpdate?.Invoke();
                if (t >= 1) { killed = true; onComplete?.Invoke(); }
            }
            catch (Exception e) { killed = true; Debug.LogWarning("DOTween: a tween was killed by " + e); }
        }

        static float Eased(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return t * (2 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Action<float> from;
        /// <summary>Starts the tween from the given value (an alpha for colours, every axis for vectors), set now.</summary>
        public Tweener From(float fromValue) { from(fromValue); return this; }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        class DOTweenComponent : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray()) t.Step(Time.deltaTime);
                tweens.RemoveAll(t => t.killed);
            }
        }

        internal static Tweener Make<T>(object target, DOGetter<T> get, DOSetter<T> set, Func<T, T> endOf, float duration,
            Func<T, T, float, T> lerp, Func<T, float, T> withValue = null)
        {
            T start = default, end = default;
            bool fixedStart = false;
            var tw = new Tweener { target = target, duration = duration };
            tw.begin = () => { if (!fixedStart) { start = get(); end = endOf(start); } };
            tw.apply = e => set(lerp(start, end, e));
            tw.from = v => { var now = get(); end = endOf(now); start = withValue(now, v); fixedStart = true; set(start); };
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tw);
            return tw;
        }

        internal static float Lerp(float a, float b, float e) => a + (b - a) * e;
        internal static Color Lerp(Color a, Color b, float e) => a + (b - a) * e;
        internal static Color WithAlpha(Color c, float a) { c.a = a; return c; }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Make(null, getter, setter, _ => endValue, duration, (a, b, e) => (int)Math.Round(Lerp(a, b, e)));
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Make(null, () => startValue, setter, _ => endValue, duration, Lerp);
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            Make(null, getter, setter, c => WithAlpha(c, endValue), duration, Lerp);
        public static Tweener ToAxis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float endValue, float duration) =>
            Make(null, getter, setter, v => { v.x = endValue; return v; }, duration, Vector3.LerpUnclamped);

        /// <summary>Pauses every playing tween of the target; returns how many.</summary>
        internal static int Pause(object target)
        {
            int n = 0;
            foreach (var t in tweens) if (ReferenceEquals(t.target, target) && t.playing && !t.killed) { t.playing = false; n++; }
            return n;
        }
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The vibrato and randomness taken by the two shakes below never reach here; each frame
        /// just adds a fresh random offset scaled by strength. DOTween uses them to set how many
        /// shakes run and how far their directions vary.
        /// </summary>
        static Tweener Shake(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, float duration, Vector3 strength, bool fadeOut)
        {
            var tw = DOTween.Make(target, get, set, _ => strength, duration,
                (s, str, e) => e >= 1 ? s : s + Vector3.Scale(UnityEngine.Random.insideUnitSphere, str) * (fadeOut ? 1 - e : 1));
            tw.ease = Ease.Linear;
            return tw;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.position, x => target.position = x, _ => endValue, duration, Vector3.LerpUnclamped);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.Make(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), _ => endValue, duration, DOTween.Lerp);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, () => target.localScale, x => target.localScale = x, _ => endValue, duration, Vector3.LerpUnclamped, (_, v) => Vector3.one * v);
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var tw = DOTween.Make(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), _ => punch, duration,
                (s, p, e) => { float w = Mathf.Sin(e * vibrato * Mathf.PI); return s + p * ((w < 0 ? w * elasticity : w) * (1 - e)); });
            tw.ease = Ease.Linear;
            return tw;
        }
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Shake(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, Vector3.one * strength, fadeOut);
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Shake(target, () => target.localScale, x => target.localScale = x, duration, Vector3.one * strength, fadeOut);

        /// <summary>Pauses the tweens started on this component (by its shortcuts); returns how many.</summary>
        public static int DOPause(this Component target) => DOTween.Pause(target);
    }
}
