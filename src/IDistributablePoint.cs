/*
 * Declares a contract for anything that exposes a read-only Vector3 position.
 */
using UnityEngine;

public interface IDistributablePoint
{
    Vector3 Position { get; }
}
