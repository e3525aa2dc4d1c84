// Small working replacement for Dreamteck Splines: moves its transform along a spline.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>While <c>follow</c> is on, moves at followSpeed units/second along <c>spline</c>, looping at the ends.</summary>
    public class SplineFollower : MonoBehaviour
    {
        public SplineComputer spline;
        public bool follow = true;
        public float followSpeed = 1f;

        double percent;

        public SplineSample Evaluate(double percent) => spline.Evaluate(percent);

        /// <summary>Jumps to <paramref name="percent"/> and places the transform there.</summary>
        public void SetPercent(double percent)
        {
            this.percent = percent;
            ApplySample();
        }

        void Update()
        {
            if (!follow || spline == null)
            {
                return;
            }
            float length = spline.Length();
            if (length > 0f)
            {
                percent += followSpeed * Time.deltaTime / length;
                percent -= Math.Floor(percent);
            }
            ApplySample();
        }

        void ApplySample()
        {
            var s = spline.Evaluate(percent);
            transform.position = s.position;
            transform.rotation = s.rotation;
        }
    }
}
