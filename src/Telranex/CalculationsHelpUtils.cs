/*
 * Small numeric helpers: solving a simple proportion and growing a base value by a percentage for
 * each level above the first.
 */
using UnityEngine;

namespace Telranex
{
    public static class CalculationsHelpUtils
    {
        /// <summary>
        /// Solves x1 / x2 = y1 / y2 for x1. When y2 is near zero it logs an error but still
        /// performs the division.
        /// </summary>
        public static float CalculateProp(float x2, float y1, float y2)
        {
            if (Mathf.Approximately(y2, 0f))
            {
                Debug.LogError("Деление на 0");
            }

            return (y1 / y2) * x2;
        }

        /// <summary>
        /// Each level above 1 adds pbf percent of value. Example: value 200, pbf 5, level 3 gives
        /// incomePerLevel 10 and returns 200 + 2 * 10 = 220. Levels below 1 are clamped to 1, which
        /// returns value unchanged.
        /// </summary>
        public static float CalculatePBF(float value, float pbf, int level)
        {
            level = Mathf.Clamp(level, 1, int.MaxValue);

            float incomePerLevel = pbf * (level - 1);

            return value + (value / 100) * incomePerLevel;
        }
    }
}
