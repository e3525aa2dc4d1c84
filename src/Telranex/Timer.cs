/*
 * A serializable countdown that the caller advances with Tick and the frame delta. startState
 * decides whether the timer starts expired or full. isFirstPass defers that choice to the first
 * Tick, so values set in the inspector are honoured. Pause stops countdown, and the Restart
 * overloads set a new interval or elapsed time.
 */
using UnityEngine;

namespace Telranex
{
    [System.Serializable]
    public class Timer
    {
        public const float minimum = 0;

        /// <summary>
        /// Before the first Tick, expiry depends only on startState; after it, on timeLeft reaching
        /// about zero.
        /// </summary>
        public bool Expired => ((timeLeft <= 0 || Mathf.Approximately(timeLeft, 0)) && !isFirstPass) || (isFirstPass && startState == StartState.Expired);
        public bool IsPaused { get; private set; }
        public float TimeLeft => timeLeft;
        public float TimeLeftNormalized => Interval > 0 ? timeLeft / Interval : 0;
        public float TimePassed => Interval - timeLeft;

        /// <summary>
        /// A non-positive interval reports the time as fully passed.
        /// </summary>
        public float TimePassedNormalized => Interval > 0 ? TimePassed / Interval : 1;

        public float Interval
        {
            get => interval;
            set => interval = value;
        }

        [SerializeField] float interval = 1;

        [SerializeField] StartState startState = StartState.Expired;
        [SerializeField, ReadonlyInspector] float timeLeft;
        [SerializeField, ReadonlyInspector] bool isFirstPass = true;

        public Timer(float interval)
        {
            this.interval = interval;
            timeLeft = interval;
            isFirstPass = true;
        }

        public Timer(float interval, float timeLeft)
        {
            this.interval = interval;
            this.timeLeft = timeLeft;
            // No first pass here, so the given timeLeft survives the first Tick.
            isFirstPass = false;
        }



        public void Tick(float deltaTime)
        {
            // The first-pass reset runs before the decrement, so a Full start already loses that
            // first delta.
            if (isFirstPass)
            {
                if (startState == StartState.Expired)
                {
                    timeLeft = 0;
                }
                else
                {
                    timeLeft = interval;
                }
                isFirstPass = false;
            }

            if (IsPaused || Expired)
                return;

            // Clamped to the interval: timeLeft 0.3 with delta 0.5 gives 0.
            timeLeft = Mathf.Clamp(timeLeft - deltaTime, minimum, Interval);
        }

        public void Restart()
        {
            isFirstPass = false;
            // After any restart, startState stays Full.
            startState = StartState.Full;
            timeLeft = interval;
            Resume();
        }

        public void Restart(float newInterval)
        {
            interval = newInterval;
            Restart();
        }

        public void Restart(float newInterval, float timePassed)
        {
            isFirstPass = false;
            interval = newInterval;
            // Excess elapsed time is clamped: interval 5 with timePassed 7 gives timeLeft 0.
            // Unlike Restart, this does not resume a paused timer.
            timePassed = Mathf.Clamp(timePassed, minimum, newInterval);
            timeLeft = Mathf.Clamp(newInterval - timePassed, minimum, Interval);
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void ResetToZero()
        {
            if (isFirstPass)
            {
                isFirstPass = false;
            }
            // This expires the timer at once, even on the first pass.
            timeLeft = 0;
        }

        public enum StartState
        {
            Full,
            Expired,
        }
    }
}
