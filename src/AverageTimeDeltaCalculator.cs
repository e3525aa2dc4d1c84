/*
 * Keeps a moving average of frame time. Each Update pushes Time.deltaTime into a queue capped at
 * timeDeltasCount entries and recomputes the mean of what the queue holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class AverageTimeDeltaCalculator : Singleton<AverageTimeDeltaCalculator>
{
    [SerializeField]
    private int timeDeltasCount = 10;
    
    private Queue<float> lastTimeDeltas = new Queue<float>();
    public float AverageDeltaTime { get; private set; }
    
    protected override void OnSingletonInitialize()
    {
        AverageDeltaTime = Time.deltaTime;
    }

    protected override void OnSingletonDestroy()
    {
        
    }

    private void Update()
    {
        lastTimeDeltas.Enqueue(Time.deltaTime);

        // One push and at most one pop per frame keep the queue at timeDeltasCount entries; e.g.
        // with a cap of 3 and deltas 0.01, 0.02, 0.03 the average is 0.02.
        if (lastTimeDeltas.Count > timeDeltasCount)
        {
            lastTimeDeltas.Dequeue();
        }

        AverageDeltaTime = 0;
        
        foreach (var lastTimeDelta in lastTimeDeltas)
        {
            AverageDeltaTime += lastTimeDelta;
        }

        AverageDeltaTime /= lastTimeDeltas.Count;
    }
}
