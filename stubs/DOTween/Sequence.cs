// Small working replacement for DOTween: a sequence of tweens placed on one timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>Runs nested tweens on its own timeline; its ease warps that timeline, nested tweens keep theirs.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float start)> items = new List<(Tween, float)>();
        float lastStart, position;

        internal Sequence() : base(Ease.Linear)
        {
        }

        /// <summary>Places the tween after everything already in the sequence.</summary>
        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Places the tween at the start time of the previously added one.</summary>
        public Sequence Join(Tween t) => Insert(lastStart, t);

        Sequence Insert(float start, Tween t)
        {
            Tweens.Remove(t);
            t.owner = this;
            t.playing = false;
            items.Add((t, start));
            lastStart = start;
            duration = Math.Max(duration, start + t.FullDuration(true));
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float fraction)
        {
            float to = fraction * duration, lo = Math.Min(position, to), hi = Math.Max(position, to);
            bool back = to < position;
            // Only tweens whose span was crossed since the last position are moved, in play order.
            for (int n = 0; n < items.Count; n++)
            {
                var (t, start) = items[back ? items.Count - 1 - n : n];
                if (hi >= start && lo <= start + t.FullDuration(true))
                {
                    t.Goto(to - start, true);
                }
            }
            position = to;
        }
    }
}
