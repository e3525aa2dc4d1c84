/*
 * Binds project-wide objects found in the loaded scenes: it queues every behaviour under the
 * UIInitializer for injection, binds the GameWindow beneath it, the SceneChanger and PlayerConfig,
 * and the RootModel with its player and submarine models.
 */
using UnityEngine;
using Zenject;

public class ProjectInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        // All UI behaviours are queued, including those on inactive children, because
        // GetComponentsInChildren(true) returns components on inactive children too.
        var uiGameObject = FindFirstObjectByType<UIInitializer>().gameObject;
        foreach(var mono in uiGameObject.GetComponentsInChildren<MonoBehaviour>(true))
        {
            Container.QueueForInject(mono);
        }
        Container.Bind<GameWindow>().ToSelf().FromInstance(uiGameObject.GetComponentInChildren<GameWindow>(true));

        Container.Bind<SceneChanger>().ToSelf().FromInstance(FindFirstObjectByType<SceneChanger>());
        Container.Bind<PlayerConfig>().ToSelf().FromInstance(FindFirstObjectByType<PlayerConfig>()).AsSingle();

        var rootModel = FindFirstObjectByType<RootModel>();
        // RootModel is initialized before binding, so its playerModel and submarineModel fields
        // are read only after Initialize has run.
        rootModel.Initialize();
        Container.Bind<RootModel>().ToSelf().FromInstance(rootModel).AsSingle();
        Container.Bind<PlayerModel>().ToSelf().FromInstance(rootModel.playerModel).AsSingle();
        Container.Bind<SubmarineModel>().ToSelf().FromInstance(rootModel.submarineModel).AsSingle();
    }
}
