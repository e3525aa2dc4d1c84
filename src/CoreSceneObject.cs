/*
 * Moves its game object into the scene named by sceneName at start, creating that scene first if
 * no loaded scene has that name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CoreSceneObject : MonoBehaviour
{
    private string sceneName = "CoreScene";

    private void Start()
    {
        var scene = SceneManager.GetSceneByName(sceneName);
        if (!scene.IsValid())
        {
            scene = SceneManager.CreateScene(sceneName);
        }

        SceneManager.MoveGameObjectToScene(this.gameObject, scene);
    }
}
