// Small working replacement for DOTween: the Transform shake shortcut.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Shakes the local position around where it is when the tween starts: vibrato shakes per second,
        /// each heading roughly opposite the last (off by up to <paramref name="randomness"/> degrees),
        /// shrinking to nothing if <paramref name="fadeOut"/>, and ending back at the start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int n = Mathf.Max(1, (int)(vibrato * duration));
            var offsets = new Vector3[n + 2];
            Vector3 dir = RandomDirection();
            for (int i = 1; i <= n; i++)
            {
                if (i > 1)
                {
                    Vector3 axis = Vector3.Cross(dir, RandomDirection()).normalized;
                    dir = Quaternion.AngleAxis(Random.Range(-randomness, randomness), axis) * -dir;
                }
                offsets[i] = dir * (fadeOut ? strength * (n - i + 1) / n : strength);
            }
            Vector3 start = Vector3.zero;
            return new Tweener(duration, Ease.Linear, () => start = target.localPosition, p =>
            {
                float x = Mathf.Clamp01(p) * (n + 1);
                int i = Mathf.Min((int)x, n);
                Vector3 v = start + Vector3.Lerp(offsets[i], offsets[i + 1], x - i);
                if (snapping)
                {
                    v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                }
                target.localPosition = v;
            });
        }

        static Vector3 RandomDirection()
        {
            while (true)
            {
                var v = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                float m = v.sqrMagnitude;
                if (m > 0.01f && m <= 1f)
                {
                    return v / Mathf.Sqrt(m);
                }
            }
        }
    }
}
