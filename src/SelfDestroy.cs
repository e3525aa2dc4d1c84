/*
 * Destroys its own GameObject on Start, in the editor, in a build or in both, as the serialized
 * destroyTime selects.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour
{
    private enum DestroyTime
    {
        OnEditorPlay,
        OnBuildPlay,
        Everyting
    }
    [SerializeField]
    private DestroyTime destroyTime = DestroyTime.Everyting;
    void Start()
    {
        // Everyting destroys in both cases; OnEditorPlay matches only in the editor and
        // OnBuildPlay only outside it.
        if(destroyTime == DestroyTime.Everyting || destroyTime == (Application.isEditor ? DestroyTime.OnEditorPlay : DestroyTime.OnBuildPlay))
        {
            Destroy(gameObject);
        }
    }
}
