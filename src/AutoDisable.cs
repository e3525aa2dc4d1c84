/*
 * Turns its own GameObject off on the first Start, so the object stays active only until then.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
}
