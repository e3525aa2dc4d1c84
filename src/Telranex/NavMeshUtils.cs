using UnityEngine;
using UnityEngine.AI;

namespace Telranex
{
    public static class NavMeshUtils
    {
        /// <summary>
        /// Метод итеративных замеров сэмпл-позиции навигационной точки
        /// </summary>
        /// <param name="minDistance">Минимальное расстояние поиска</param>
        /// <param name="maxDistance">Максимальное расстояние поиска</param>
        /// <param name="areaMask">Маска зоны сэмплинга</param>
        /// <param name="maxIterations">Максимальное непосредственных замеров</param>
        /// <param name="navMeshHit">Результат попадания в область навигации</param>
        /// <param name="sourcePosition">Позиция поиска</param>
        public static bool SamplePositionIterative(Vector3 sourcePosition, out NavMeshHit navMeshHit, float minDistance, float maxDistance, int maxIterations, int areaMask)
        {
            // Zero iterations or an empty area mask can never hit, so they are logged and fail.
            if (minDistance < 0 || maxDistance < 0 || maxIterations == 0 || areaMask == 0)
            {
                Debug.LogError("SamplePositionIterative(). Invalid args");
                navMeshHit = new NavMeshHit();
                return false;
            }
            
            // Radii go from minDistance to maxDistance in equal steps, smallest first, so the
            // smallest radius that finds a hit wins. Example: 1 to 5 with 5 iterations tries 1, 2,
            // 3, 4 and 5. One iteration tries only minDistance.
            var iterationDistanceStep = 0f;

            if (maxIterations > 1)
            {
                iterationDistanceStep = (maxDistance - minDistance) / (maxIterations - 1);
            }
            
            // A negative maxIterations skips the loop and returns false without a log.
            for (var i = 0; i < maxIterations; i++)
            {
                var iterationMinDistance = minDistance + (iterationDistanceStep * i);
                if (NavMesh.SamplePosition(sourcePosition, out var localHit, iterationMinDistance, areaMask))
                {
                    navMeshHit = localHit;
                    return true;
                }
            }
            
            // An out parameter must be assigned on every path, hence the empty hit.
            navMeshHit = new NavMeshHit();
            return false;
        }
        
        /// <summary>
        /// Метод итеративных замеров сэмпл-позиции навигационной точки
        /// </summary>
        /// <param name="minDistance">Минимальное расстояние поиска</param>
        /// <param name="maxDistance">Максимальное расстояние поиска</param>
        /// <param name="filter">Фильтр зоны сэмплинга</param>
        /// <param name="maxIterations">Максимальное непосредственных замеров</param>
        /// <param name="navMeshHit">Результат попадания в область навигации</param>
        /// <param name="sourcePosition">Позиция поиска</param>
        public static bool SamplePositionIterative(Vector3 sourcePosition, out NavMeshHit navMeshHit, float minDistance, float maxDistance, int maxIterations, NavMeshQueryFilter filter)
        {
            // Same search as the area-mask overload, but the filter also carries the agent type.
            if (minDistance < 0 || maxDistance < 0 || maxIterations == 0 || filter.areaMask == 0)
            {
                Debug.LogError("SamplePositionIterative(). Invalid args");
                navMeshHit = new NavMeshHit();
                return false;
            }
            
            var iterationDistanceStep = 0f;

            if (maxIterations > 1)
            {
                iterationDistanceStep = (maxDistance - minDistance) / (maxIterations - 1);
            }
            
            for (var i = 0; i < maxIterations; i++)
            {
                var iterationMinDistance = minDistance + (iterationDistanceStep * i);
                if (NavMesh.SamplePosition(sourcePosition, out var localHit, iterationMinDistance, filter))
                {
                    navMeshHit = localHit;
                    return true;
                }
            }
            
            navMeshHit = new NavMeshHit();
            return false;
        }
    }
}
