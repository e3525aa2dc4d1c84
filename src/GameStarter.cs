/*
 * Starts and restarts a play session and runs its two ending sequences. Construct records the
 * submarine's and player's starting poses from their transforms; Start runs the start sequence and
 * subscribes to the root model's submarine-destroyed and game-finished events. A destroyed
 * submarine freezes time, mutes audio and fades to the bad ending, then on Space restores time and
 * volume and restarts; finishing the game shows the good ending and quits on Space.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;

public class GameStarter : MonoBehaviour
{
    private RootModel rootModel;
    private GameWindow gameWindow;
    private Vector3 submarineStartPosition;
    private Quaternion submarineStartRotation;
    private Vector3 playerStartPosition;
    private Quaternion playerStartRotation;
    private SubmarineMovement submarineMovement;
    private PlayerMovement playerMovement;

    [Zenject.Inject]
    public void Construct(
        RootModel rootModel,
        SubmarineMovement submarineMovement,
        PlayerMovement playerMovement,
        GameWindow gameWindow)
    {
        this.rootModel = rootModel;
        this.submarineMovement = submarineMovement;
        this.playerMovement = playerMovement;
        this.gameWindow = gameWindow;

        // Poses are captured once here, so every restart teleports back to the poses the
        // transforms had at injection time.
        submarineStartPosition = submarineMovement.transform.position;
        submarineStartRotation = submarineMovement.transform.rotation;
        playerStartPosition = playerMovement.transform.position;
        playerStartRotation = playerMovement.transform.rotation;
    }

    private void Start()
    {
        Restart();
        rootModel.submarineModel.SubmarineDestroyed += SubmarineModel_SubmarineDestroyed;
        rootModel.GameFinished += RootModel_GameFinished;
    }

    private void OnDestroy()
    {
        rootModel.submarineModel.SubmarineDestroyed -= SubmarineModel_SubmarineDestroyed;
        rootModel.GameFinished -= RootModel_GameFinished;
    }

    private void SubmarineModel_SubmarineDestroyed(object sender, EventArgs e)
    {
        BadEndingSequence().Forget();
    }

    private void RootModel_GameFinished(object sender, EventArgs e)
    {
        GoodEndingSequence().Forget();
    }

    public void Restart()
    {
        StartSequence().Forget();
    }

    private async UniTaskVoid BadEndingSequence()
    {
        Time.timeScale = 0f;
        var prevGlobalVolume = AudioListener.volume;
        AudioListener.volume = 0f;

        await gameWindow.ShowBadEnding();

        // Waits frame by frame for Space; UniTask.Yield resumes on each player-loop frame even
        // with timeScale at 0.
        while (!Input.GetKeyDown(KeyCode.Space))
        {
            await UniTask.Yield();
        }

        gameWindow.Restart();
        Time.timeScale = 1f;
        // Restores the volume saved before muting; the good ending never restores it because the
        // application quits instead.
        AudioListener.volume = prevGlobalVolume;
        StartSequence().Forget();
    }

    private async UniTaskVoid GoodEndingSequence()
    {
        Time.timeScale = 0f;
        AudioListener.volume = 0f;

        await gameWindow.ShowGoodEnding();

        while (!Input.GetKeyDown(KeyCode.Space))
        {
            await UniTask.Yield();
        }

        Application.Quit();
    }

    private async UniTaskVoid StartSequence()
    {
        FindFirstObjectByType<InteractionModeController>().InitializeInteractionMode();
        rootModel.submarineModel.RestoreHullDurability(100f);
        submarineMovement.Teleport(submarineStartPosition, submarineStartRotation);
        playerMovement.Teleport(playerStartPosition, playerStartRotation);

        // Force the camera not to interpolate between changes in its position.
        var mainCamBrain = Camera.main.GetComponent<CinemachineBrain>();
        var defaultBlend = mainCamBrain.DefaultBlend;
        mainCamBrain.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.Cut, 0f);
        mainCamBrain.ManualUpdate();
        // The previous blend is put back after a single manual update, so only this update cuts
        // and later camera changes blend as configured.
        mainCamBrain.DefaultBlend = defaultBlend;

        // Only active Npc objects are found and restarted.
        FindObjectsByType<Npc>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).ToList().ForEach(x => x.Restart());
    }
}
