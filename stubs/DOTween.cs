// A plain stand-in for the DOTween package (DG.Tweening), written for this project's scripts
// from what they call; it is not DOTween. Tweens are linear, with no easing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal class Tween
        {
            internal Action<float> Setter;
            internal float Start, End, Duration, Elapsed;
        }

        internal static readonly List<Tween> Tweens = new();

        /// <summary>Moves the value from where it is now to the end value over the duration, frame by frame.</summary>
        public static void To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Tweens.Add(new Tween { Setter = setter, Start = getter(), End = endValue, Duration = duration });

        internal static void Update(float deltaTime)
        {
            foreach (var tween in Tweens.ToArray())
            {
                tween.Elapsed += deltaTime;
                try
                {
                    tween.Setter(Mathf.Lerp(tween.Start, tween.End, tween.Duration > 0 ? tween.Elapsed / tween.Duration : 1));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Elapsed = tween.Duration;
                }
                if (tween.Elapsed >= tween.Duration) Tweens.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static void DOPitch(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.pitch, x => target.pitch = x, endValue, duration);
    }
}
