/*
 * Declares a DebugBase component with no members of its own.
 */
using UnityEngine;

public class DG_Line : DebugBase
{
}
