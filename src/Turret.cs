/*
 * Has empty Start and Update methods, so it adds no behaviour to its GameObject.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
}
