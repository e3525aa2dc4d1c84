/*
 * A ScriptableObject asset holding a serializable list of GameObject references.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableCeilingToolData : ScriptableObject
{
    public List<GameObject> disabledCeilingGos = new List<GameObject>();
}
