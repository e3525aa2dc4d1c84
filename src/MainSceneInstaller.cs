/*
 * Registers scene objects with the Zenject container at install time. It queues for injection
 * every behaviour under the first PlayerInstance and under the submarine's SubmarineMovement, each
 * active Npc, and a GameFinishTrigger if one exists. It binds the non-cabin and cabin
 * SubmarineSetuper objects as GameObjects under the ids "Submarine" and "SubmarineCabin", and
 * binds the player, player movement and submarine movement as single instances.
 */
using Dreamteck.Splines;
using System.Linq;
using UnityEngine;
using Zenject;

public class MainSceneInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        var player = FindFirstObjectByType<PlayerInstance>();
        foreach(var mono in player.GetComponentsInChildren<MonoBehaviour>())
        {
            Container.QueueForInject(mono);
        }

        // The scene must hold an active SubmarineSetuper with IsSubmarineCabin false; otherwise
        // FirstOrDefault yields null and reading gameObject throws.
        var submarineGo = FindObjectsByType<SubmarineSetuper>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(x => x.IsSubmarineCabin == false).gameObject;
        Container.Bind<GameObject>().WithId("Submarine").FromInstance(submarineGo).AsCached();

        var submarine = submarineGo.GetComponentInChildren<SubmarineMovement>();
        foreach (var mono in submarine.GetComponentsInChildren<MonoBehaviour>())
        {
            Container.QueueForInject(mono);
        }

        var submarineCabinGo = FindObjectsByType<SubmarineSetuper>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(x => x.IsSubmarineCabin == true).gameObject;
        Container.Bind<GameObject>().WithId("SubmarineCabin").FromInstance(submarineCabinGo).AsCached();

        foreach (var npc in FindObjectsByType<Npc>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            Container.QueueForInject(npc);
        }

        var gameFinishTrigger = FindFirstObjectByType<GameFinishTrigger>();
        if (gameFinishTrigger != null)
        {
            Container.QueueForInject(gameFinishTrigger);
        }

        Container.Bind<PlayerInstance>().ToSelf().FromInstance(player).AsSingle();
        Container.Bind<PlayerMovement>().ToSelf().FromInstance(player.GetComponentInChildren<PlayerMovement>()).AsSingle();
        Container.Bind<SubmarineMovement>().ToSelf().FromInstance(submarine).AsSingle();
    }
}
