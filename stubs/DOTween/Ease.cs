// Small working replacement for DOTween: the easing curves the game uses.
using System;

namespace DG.Tweening
{
    /// <summary>Linear is the sequence/shake default and OutQuad the tween default; the others are named by src.</summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        OutSine,
        InOutSine
    }

    static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                default:
                    return t;
            }
        }
    }
}
