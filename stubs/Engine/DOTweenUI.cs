// Stand-in for DOTween's UI module and its AnimationCurve ease (DG.Tweening): the shortcuts src/ calls on UI graphics.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Make(target, () => target.color, x => target.color = x, c => DOTween.WithAlpha(c, endValue), duration, DOTween.Lerp, DOTween.WithAlpha);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Make(target, () => target.color, x => target.color = x, _ => endValue, duration, DOTween.Lerp);
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = e => animCurve.Evaluate(e); return t; }
    }
}
