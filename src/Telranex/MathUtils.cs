/*
 * Stateless numeric helpers: integer GCD, percentage modifiers and their inverse, quadratic roots,
 * proportions, per-level growth, easing curves, Gaussian sampling, exponential damping, rounding
 * to a step, and Bezier and Catmull-Rom points. The percentage helpers share the percentToPart and
 * partToPercent constants. RandomGaussian relies on BoxMullerSample; apart from that, the methods
 * do not call one another.
 */
using System;
using UnityEngine;

namespace Telranex
{
    public static class MathUtils
    {
        public const float minPart = 0;
        public const float maxPart = 1;
        public const float zeroPercent = 0;
        public const float partToPercent = 100;
        /// <summary>
        /// Turns a percentage into a fraction: 50 times 0.01 is 0.5. partToPercent goes the other
        /// way.
        /// </summary>
        public const float percentToPart = 0.01f;
        public const float minLerp = 0;
        public const float maxLerp = 1;
        public const float max3dAngle = 360;
        public const float SectorMaxAngle = 360;
        public const float minAngle = 0;
        public const float max2dAngle = 180;
        public const float halfNormalized = 0.5f;
        public const float maxNormalized = 1;

        public static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
                b = a % (a = b);
            return a < 0 ? -a : a;
        }

        public static float Modify(float source, float modPerc)
        {

           if (Mathf.Approximately(modPerc, 0f)) return source;
            // Example: source 200 and modPerc 50 give 200 * 1.5 = 300; modPerc -50 gives 100.
            return source * (1f + (modPerc * MathUtils.percentToPart));
        }
        
        public static float RemoveModifier(float source, float modPerc)
        {

            if (Mathf.Approximately(source, 0f)) return source;
            // Reverses Modify: 300 with modPerc 50 gives 300 / 150 * 100 = 200.
            return (source / (MathUtils.partToPercent + modPerc) * MathUtils.partToPercent);
        }

        /// <summary>
        /// ax^2+bx+c = 0
        /// "Способы решения уравнений" Справочное пособие для учащихся, И С Петраков, «Просвещение», 1983
        /// </summary>
        public static float[] SolveQuadraticEquation(float a, float b, float c)
        {
            // The discriminant sets how many roots come back: none below zero, one when it is
            // about zero, and two otherwise, with the + root first.
            var d = b * b - 4 * a * c;
            
            if (d < 0)
            {
                return new float[] { };
            }

            if (Mathf.Approximately(d, 0))
            {
                return new float[] { -b / (2.0f * a) };
            }

            //d>0
            var sqrtD = Mathf.Sqrt(d);

            var roots = new[]
            {
                (-b + sqrtD) / (2.0f * a),
                (-b - sqrtD) / (2.0f * a)
            };

            return roots;
        }
        
        public static float Proportion(float x2, float y1, float y2)
        {
            if (Mathf.Approximately(y2, 0f))
            {
                // The error is only logged; the division below still runs.
                Debug.LogError("Деление на 0");
            }
            return y1 / y2 * x2;
        }
        
        public static float CalculatePBF(float value, float pbf, int level)
        {
            // Levels below 1 count as level 1, which adds no bonus. Example: value 100, pbf 5 and
            // level 3 give sumPBF 10 and a result of 110.
            level = Mathf.Clamp(level, 1, int.MaxValue);
            var sumPBF = pbf * (level - 1);
            return value + ((value / MathUtils.partToPercent) * sumPBF);
        }
        
        public static float ArcCotangent(float angle)
        { 
        // Example: 1 gives π/2 - π/4 = π/4. Negative inputs give results between -π/2 and 0.
        return ((angle < 0.0f) ? -Mathf.PI / 2 : Mathf.PI / 2) - Mathf.Atan(angle);
        }
        public static float SinSmoothing(float normalizedValue)
        {
            // Maps 0..1 onto the rising half of a sine wave and back to 0..1, which eases both
            // ends. 0.5 stays 0.5, and 0.25 becomes about 0.146.
            var smooth1 = Mathf.Sin(Mathf.Lerp(-Mathf.PI / 2, Mathf.PI / 2, normalizedValue));
            return Mathf.InverseLerp(-1, 1, smooth1);
        }
        
        public static (float,float) RandomGaussian(float mean = 0, float variance = 1) {
            // Both samples share the same mean and are scaled by the standard deviation, the square
            // root of the variance.
            var (x, y) = BoxMullerSample();
            var deviation = Mathf.Sqrt(variance);
            return (mean + x * deviation, mean + y * deviation);
        }

        /// <summary>
        /// Polar form of Box-Muller: one point strictly inside the unit circle yields two
        /// independent standard normal samples.
        /// </summary>
        static (float,float) BoxMullerSample() {
            Vector2 circle;
            do {
                circle = UnityEngine.Random.insideUnitCircle;
            }
            while (circle == Vector2.zero); // Skip zero sample point.
            float radiusSq = circle.sqrMagnitude;
            // radiusSq is below 1, so the log is negative and the square root is real.
            float factor = Mathf.Sqrt(-2 * Mathf.Log(radiusSq) / radiusSq);
            return (circle.x * factor, circle.y * factor);
        }

        public static float LerpByParabola(float x)
        {
                // Returns 0 at x 0 and at x 1, and peaks at 1 when x is 0.5.
                return 4 * (x - x * x);
        }
        
        /// <summary>
        ///     Динамическая линейная упрощенная интерполяция.
        /// </summary>
        /// <param name="curValue">Текущее значение.</param>
        /// <param name="endValue">Конечное значение.</param>
        /// <param name="rate">Скорость интерполяции.</param>
        /// <param name="deltaTime">Дельта время.</param>
        public static float Damp(this float curValue, float endValue, float rate, float deltaTime)
        {
            // The exponential factor makes damping independent of frame rate. Rate 5 and deltaTime
            // 0.1 close 1 - e^-0.5 of the gap, about 39%.
            return Mathf.Lerp(curValue, endValue, 1 - Mathf.Exp(-rate * deltaTime));
        }
        
        public static float Round(float value, float precision = 1f)
        {
            // Example: 7.3 with precision 0.5 leaves mod 0.3 and drops to 7.0. Since 0.3 ≥ 0.25,
            // the result is 7.5.
            var mod = value % precision;
            value -= mod;
            if (mod >= precision / 2)
                value += precision;
            return value;
        }
        
        public static Vector3 GetBezierCurvePoint(Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var oneMinusT = 1.0f - t;
            // Quadratic Bezier: the curve passes p1 at t 0 and p3 at t 1, and is pulled toward p2.
            return oneMinusT * oneMinusT * p1 + 2.0f * oneMinusT * t * p2 + t * t * p3;
        }

        public static Vector3 GetCatmullRomCurvePoint(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            var v0 = 2.0f * p2;
            var v1 = p3 - p1;
            var v2 = 2.0f * p1 - 5.0f * p2 + 4.0f * p3 - p4;
            var v3 = -p1 + 3.0f * p2 - 3.0f * p3 + p4;

            // Catmull-Rom segment from p2 at t 0 to p3 at t 1; p1 and p4 only shape the tangents.
            return 0.5f * (v0 + v1 * t + v2 * t * t + v3 * t * t * t);
        }

        public static float GetBezierCurveLength(Vector3 p1, Vector3 p2, Vector3 p3, int resolution = 10)
        {
            // Sums resolution straight chords from p1. A resolution of 0 or less returns 0.
            var length = 0f;
            var prevPos = p1;
            for (var i = 1; i <= resolution; i++)
            {
                var t = i / (float)resolution;
                var nextPos = GetBezierCurvePoint(p1, p2, p3, t);
                length += Vector3.Distance(prevPos, nextPos);
                prevPos = nextPos;
            }

            return length;
        }
    }
}
