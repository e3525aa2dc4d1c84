/*
 * Serializable wrapper holding one private GUID string for Unity serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class GUIDReference
{
    [SerializeField]
    private string serializedGUID;
}
