using UnityEngine;

namespace Telranex
{
    public static class MovementUtils
    {
        /// <summary>
        /// curSpeed becomes the end-of-frame speed. curFrameSpeed is the average over the frame,
        /// including the part after the speed hits a clamp limit. Example: speed 0, acceleration
        /// 10, deltaTime 1, max 5 accelerates for 0.5 s at an average of 2.5, then runs 0.5 s at 5,
        /// giving 3.75.
        /// </summary>
        public static void CalculateSpeed(ref float curSpeed, out float curFrameSpeed, float deltaTime, float acceleration, float minSpeed, float maxSpeed)
        {
            // Both values are divisors below. On zero, the speed is returned unclamped.
            if (Mathf.Approximately(deltaTime, 0) || Mathf.Approximately(acceleration, 0))
            {
                curFrameSpeed = curSpeed;
                return;
            }

            curSpeed = Mathf.Clamp(curSpeed, minSpeed, maxSpeed);
            var prevSpeed = curSpeed;
            curSpeed = Mathf.Clamp(curSpeed + acceleration * deltaTime, minSpeed, maxSpeed);
            var speedDelta = curSpeed - prevSpeed;
            var accelerationTime = speedDelta / acceleration;//прошедшее время ускорения
            var avgSpeed = prevSpeed + (speedDelta / 2f); // средняя скорость за ускорение

            curFrameSpeed = (avgSpeed * accelerationTime / deltaTime) + (curSpeed * (deltaTime - accelerationTime) / deltaTime); // скорость за кадр
        }

        /// <summary>
        /// Keeps full speed until the last preferredSpeed * preferredBrakeTime / 2 of distance,
        /// then falls linearly to 0. Example: speed 10 with brake time 2 gives speed 5 at 5
        /// remaining.
        /// </summary>
        public static float CalculateSpeedWithCustomBrake(float remainingDistance, float preferredSpeed, float preferredBrakeTime, float brakeSpeedCurvature = 1)
        {
            remainingDistance = Mathf.Clamp(remainingDistance, 0, float.MaxValue);

            // двигаемся равномерно равномерно с максимальной скоростью, которая нам нравится, и затем тормозим равномерно с 'preferredBrakeTime'
            var distanceToBrake = preferredSpeed * preferredBrakeTime / 2; // время замедления над 2

            // это наш скалярный параметр t. 0 при t=0, 1 при t=distanceToBrake
            float t = Mathf.Clamp01(1 - (remainingDistance / distanceToBrake));
            return Mathf.Lerp(preferredSpeed, 0, t);
        }
    }
}
