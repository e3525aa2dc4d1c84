/*
 * Declares an abstract, memberless MonoBehaviour that the DG_ debug components derive from.
 */
using UnityEngine;

public abstract class DebugBase : MonoBehaviour
{
}
