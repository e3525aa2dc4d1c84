/*
 * Collects every component of type T in a scene, the active scene by default, by searching each
 * root object's hierarchy with inactive objects included.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class MonobehaviourUtils
{
    public static List<T> GetAllSceneComponents<T>() where T : Object
    {
        return GetAllSceneComponents<T>(SceneManager.GetActiveScene());
    }
    
    public static List<T> GetAllSceneComponents<T>(Scene scene) where T : Object
    {
        var rootGameObjects = scene.GetRootGameObjects();

        var result = new List<T>();
        
        foreach (var rootGameObject in rootGameObjects)
        {
            result.AddRange(rootGameObject.GetComponentsInChildren<T>(true));
        }

        return result;
    }
}
