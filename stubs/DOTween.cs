// Stand-in for DOTween: the tweens the game starts, run linearly over the engine's frame clock.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float delay, elapsed;
        int loops = 1;
        LoopType loopType;

        /// <summary>begin reads the start value once the delay is over and returns the setter.</summary>
        internal Tween(float duration, Func<Action<float>> begin)
        {
            this.duration = duration;
            this.begin = begin;
            running.Add(this);
        }

        /// <summary>-1 loops for ever.</summary>
        public Tween SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (Tween tween in running.ToList())
            {
                tween.elapsed += deltaTime;
                if (tween.elapsed < tween.delay) continue;
                tween.apply ??= tween.begin();
                // Progress is linear with no ease, unlike DOTween, whose default ease is OutQuad.
                // Halfway through a 1-second move, the target sits exactly midway here.
                float progress = tween.duration > 0 ? (tween.elapsed - tween.delay) / tween.duration : 1;
                bool done = tween.loops >= 0 && progress >= tween.loops;
                int loop = done ? tween.loops - 1 : (int)progress;
                float part = done ? 1 : progress - loop;
                tween.apply(tween.loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - part : part);
                if (done) running.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) => new Tween(duration, () =>
        {
            Vector3 start = target.position;
            return t => target.position = new Vector3(start.x + (endValue.x - start.x) * t, start.y + (endValue.y - start.y) * t, start.z + (endValue.z - start.z) * t);
        });

        public static Tween DOFade(this Image target, float endValue, float duration) => new Tween(duration, () =>
        {
            float start = target.color.a;
            return t => target.color.a = start + (endValue - start) * t;
        });
    }
}
