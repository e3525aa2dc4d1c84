/*
 * Drives NavMeshAgent motion by hand. UpdateVelocity keeps a velocity and speed that the caller
 * holds between frames. It turns that velocity toward the agent's desiredVelocity at a capped
 * rate, changes speed through MovementUtils.CalculateSpeed, slows in turns and writes the result
 * into agent.velocity. UpdateSpeedCustom sets agent.speed from acceleration and a braking ramp,
 * and stamps the frame in a static table that CheckForCustomSpeedControl reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Telranex
{
    public static class NavMeshAgentUtils
    {
        /// <summary>
        /// Last Time.frameCount at which UpdateSpeedCustom ran for each agent. The table is static,
        /// so every caller shares it.
        /// </summary>
        private static Dictionary<NavMeshAgent, int> agentMaxSpeedUpdateFrame = new Dictionary<NavMeshAgent, int>();
        
        public static void UpdateVelocity(NavMeshAgent navAgent, ref Vector3 curVelocity, ref float curSpeed, float deltaTime, float rotationSpeed, float corneringSlowingPerc, bool clampSpeedOnCloseDistance = true)
        {
            if (Mathf.Approximately(deltaTime, 0))
            {
                return;
            }
            
            // CalculateSpeed below divides by the acceleration, so a zero value is refused here.
            if (Mathf.Approximately(navAgent.acceleration, 0) || Mathf.Approximately(rotationSpeed, 0))
            {
                Debug.LogError("CalculateVelocity невалидные аргументы");
                return;
            }

            // Something else stopped the agent, so the cached speed and velocity are cleared
            // rather than carried over.
            if (navAgent.velocity == Vector3.zero && curSpeed > 0)
            {
                curSpeed = 0;
                curVelocity = Vector3.zero;
            }
                        
            var targetVelocity = navAgent.desiredVelocity;
            if (curVelocity != targetVelocity)
            {
                var distanceToTarget = targetVelocity.magnitude;
                // The desired velocity's length is the target speed. Bounding CalculateSpeed
                // between it and the current speed lets the speed reach the target without
                // overshooting.
                var minSpeed = Mathf.Min(distanceToTarget, curSpeed);
                var maxSpeed = Mathf.Max(distanceToTarget, curSpeed);
                
                // поворачиваем curVelocity в сторону навигации на угол, который может пройти за 1 кадр
                var newVelocity = curVelocity == Vector3.zero ? navAgent.transform.forward.normalized : curVelocity;
                var hasFinishedRotation = false;
                if (targetVelocity != Vector3.zero)
                {
                    // A magnitude delta of 0 turns the vector without changing its length. 180
                    // degrees per second with deltaTime 0.02 allows 3.6 degrees this frame.
                    newVelocity = Vector3.RotateTowards(newVelocity, targetVelocity, rotationSpeed * Mathf.Deg2Rad * deltaTime, 0f);
                    hasFinishedRotation = Mathf.Approximately(Vector3.Dot(newVelocity.normalized, targetVelocity.normalized), 1f);
                }

                // Closer to the end than the agent's radius and still turning, the agent steers
                // straight at the target velocity. The method then returns early and skips the
                // turn slowdown.
                if ( 
                    clampSpeedOnCloseDistance 
                    && newVelocity != Vector3.zero 
                    && !hasFinishedRotation 
                    && navAgent.enabled 
                    && !float.IsInfinity(navAgent.remainingDistance)
                    && navAgent.remainingDistance < navAgent.radius)
                {
                    var velocityDelta = targetVelocity - curVelocity;
                    
                    // The velocity changes by at most acceleration * deltaTime. Acceleration 8 and
                    // deltaTime 0.02 give 0.16.
                    var steerVector = velocityDelta.normalized * navAgent.acceleration * deltaTime;
                    newVelocity = curVelocity + steerVector;
                    
                    curSpeed = Mathf.Clamp(newVelocity.magnitude, 0, distanceToTarget);
                    newVelocity = newVelocity.normalized * curSpeed;
                    navAgent.velocity = newVelocity;
                    curVelocity = newVelocity;
                    
                    return;
                }
                
                // 1 speeds up toward the target speed and -1 slows down; Mathf.Sign returns 1 for
                // 0.
                var accelerationVal = Mathf.Sign(distanceToTarget - curSpeed);

                // After this call, curSpeed holds the speed at the end of the frame and
                // curFrameSpeed the average over the frame.
                MovementUtils.CalculateSpeed(ref curSpeed, out var curFrameSpeed, deltaTime, navAgent.acceleration * accelerationVal, minSpeed, maxSpeed);

                Vector3 AreaOfZero(Vector3 velocity)
                {
                    return new Vector3(velocity.x, 0, velocity.z);
                }

                // замедляем курсовую для созданиия эффекта выхода из заноса
                var oldVector = AreaOfZero(newVelocity);
                var desiredVelocity = AreaOfZero(targetVelocity);

                // Uses the turn as a fraction of 180 degrees, times the percentage. Example: 90
                // degrees, 50 percent and deltaTime 0.02 give 0.5 * 0.5 * 0.02 * 22.222,
                // about 0.11, which cuts both speeds by 11%. Lerp clamps the factor to 1.
                var slowingFactor = Mathf.Clamp(Vector3.Angle(oldVector, desiredVelocity) / 180, 0, 1) * (corneringSlowingPerc / 100) * deltaTime *
                          22.222f;
                curSpeed = Mathf.Lerp(curSpeed, 0, slowingFactor);
                curFrameSpeed = Mathf.Lerp(curFrameSpeed, 0, slowingFactor);

                // The agent moves at the frame's average speed. The cached velocity keeps the
                // end-of-frame speed for the next call.
                navAgent.velocity = (newVelocity.normalized * curFrameSpeed);
                curVelocity = newVelocity.normalized * curSpeed;
            }
            else
            {
                navAgent.velocity = curVelocity;
            }
        }

        public static void UpdateSpeedWithCustomBrake(NavMeshAgent agent, float speedMaximum, float preferredBrakeTime)
        {
            // Only the part of the path beyond stoppingDistance counts. Example: speedMaximum 6
            // and brake time 1 give a braking distance of 3, so 1.5 left gives a speed of 3.
            var distanceToStop = Mathf.Clamp(agent.remainingDistance - agent.stoppingDistance, 0, float.MaxValue);
            agent.speed = MovementUtils.CalculateSpeedWithCustomBrake(distanceToStop, speedMaximum, preferredBrakeTime);
        }

        /// <summary>
        /// Функция синхронизации скорости агента со скоростью перса.
        /// </summary>
        public static void UpdateSpeedCustom(NavMeshAgent agent, float speedMaximum, float acceleration, float deceleration, float deltaTime)
        {
            // The frame is stamped first, so CheckForCustomSpeedControl sees the update however
            // the speed turns out.
            agentMaxSpeedUpdateFrame[agent] = Time.frameCount;
            
            var brakeTime = speedMaximum / deceleration; // секунды чтобы дойти до 0 скорости
            // Example: speedMaximum 6 and deceleration 3 give 2 seconds and a braking distance of
            // 6.
            var brakeDistance = speedMaximum * brakeTime / 2; // расстояние которое мы проходим с равномерным торможением.
            var distanceToStop = Mathf.Clamp(agent.remainingDistance - agent.stoppingDistance, 0, float.MaxValue);

            //если расстояние больше, чем расстояние которое мы проходим при торможении, то движемся равномерно с ускорением, иначе - замедляемся
            float speed;
            if (distanceToStop > brakeDistance)
            {
                speed = Mathf.MoveTowards(agent.speed, speedMaximum, acceleration * deltaTime);
            }
            else
            {
                // Passing brakeTime makes the ramp start at the same brakeDistance. The speed then
                // falls linearly to 0 at distanceToStop 0.
                speed = MovementUtils.CalculateSpeedWithCustomBrake(distanceToStop, speedMaximum, brakeTime);
            }

            //если до конечной точки осталось 0, то тормозим до 0
            if (distanceToStop > 0)
            {
                // The 0.1 floor keeps the agent moving while any distance is left.
                agent.speed = Mathf.Clamp(speed, 0.1f, speedMaximum);
            }
            else
            {
                agent.speed = 0;
            }
        }

        public static bool CheckForCustomSpeedControl(NavMeshAgent agent)
        {
            // Accepting the previous frame means a check made before this frame's
            // UpdateSpeedCustom call still counts. Agents that were never stamped give false.
            if (agentMaxSpeedUpdateFrame.TryGetValue(agent, out var updateFrame))
            {
                // обновление в последний кадр
                return (updateFrame >= Time.frameCount - 1);
            }

            return false;
        }

        /// <summary>
        /// Проверка агента на достижение конечной точки навигации.
        /// </summary>
        public static bool HasReachedDestination(NavMeshAgent navAgent)
        {
            // Each test below returns true on its own. An agent that is neither on the NavMesh nor
            // on a link cannot move, so it counts as arrived.
            if (!navAgent.isOnNavMesh && !navAgent.isOnOffMeshLink)
            {
                return true;
            }

            if (navAgent.isStopped)
            {
                return true;
            }

            if (navAgent.pathStatus == NavMeshPathStatus.PathInvalid)
            {
                return true;
            }

            // remainingDistance is only used once no path is pending.
            if (!navAgent.pathPending && navAgent.remainingDistance < navAgent.stoppingDistance)
            {
                return true;
            }

            // Falls back to the offset from the agent's position to its destination. That offset
            // is checked with IsShorterThan against stoppingDistance, but never less than 0.01.
            if (navAgent.transform.position == navAgent.destination || (navAgent.destination - navAgent.transform.position).IsShorterThan(Mathf.Max(0.01f, navAgent.stoppingDistance)))
            {
                return true;
            }

            return false;
        }
    }
}
