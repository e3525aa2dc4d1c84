/*
 * Declares a DebugBase subclass that adds no members of its own.
 */
using UnityEngine;

public class ObstacleCheckBox : DebugBase
{
    
}
