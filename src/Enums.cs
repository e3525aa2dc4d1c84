/*
 * Defines the PlayerInteractionMode and AnimatorCheckObject enumerations, each a fixed set of
 * named values.
 */
using UnityEngine;

public enum PlayerInteractionMode
{
    None,
    Person,
    Submarine,
    LeftTurret,
    RightTurret
}
public enum AnimatorCheckObject
{
    State,
    Tag,
    Transition
}
