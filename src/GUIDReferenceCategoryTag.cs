/*
 * MonoBehaviour whose Start and Update bodies are empty, adding no behaviour.
 */
using UnityEngine;

public class GUIDReferenceCategoryTag : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
