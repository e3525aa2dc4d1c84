/*
 * Spreads periodic work for many elements across frames using the frame counter.
 */
using UnityEngine;
namespace Telranex
{
    public class LoadBalancingUtils
    {
        /// <summary>
        /// Assumes 60 frames per second to turn cycleDuration into a frame period. Example:
        /// cycleDuration 0.5 gives a period of 30, so element 7 runs on frames 7, 37, 67 and so on.
        /// Periods that truncate to 0 become 1, so every element runs every frame.
        /// </summary>
        public static bool CheckNeedCalculate(int elementIndex, float cycleDuration)
        {
            int tickRate = 60;

            int frameCount = UnityEngine.Time.frameCount;

            int loadFactor = (int)(tickRate * cycleDuration);
            if (loadFactor == 0)
            {
                loadFactor = 1;
            }

            int frameSlot = frameCount % loadFactor;
            int elementSlot = elementIndex % loadFactor;
            return frameSlot == elementSlot;
        }
    }
}
