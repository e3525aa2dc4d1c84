/*
 * Holds a serializable pair of Vector3 endpoints, start and end, which the constructor sets
 * together.
 */
using System;
using UnityEngine;

namespace Telranex.Math
{
    [Serializable]
    public class Segment
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public Segment(Vector3 startPoint, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }
    }
}
