/*
 * Declares a memberless property attribute used to mark inspector fields, as on
 * DG_Bounds.boundsSize.
 */
using UnityEngine;

public class ReadonlyInspectorAttribute : PropertyAttribute
{
}
