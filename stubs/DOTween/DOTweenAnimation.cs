// Small working replacement for DOTween: the inspector animation component (a local move).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Builds, in Awake, one tween moving <c>target</c>'s local position to <c>endValue</c>.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public Transform target;
        public Vector3 endValue;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool autoPlay = true;

        readonly List<Tween> tweens = new List<Tween>();

        void Awake()
        {
            Transform t = target != null ? target : transform;
            Vector3 from = Vector3.zero;
            var tween = new Tweener(duration, easeType, () => from = t.localPosition, p => t.localPosition = Vector3.LerpUnclamped(from, endValue, p))
                .SetLoops(loops, loopType);
            tween.playing = autoPlay;
            tweens.Add(tween);
        }

        public List<Tween> GetTweens() => tweens;
    }
}
