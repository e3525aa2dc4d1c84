/*
 * Runs the in-game HUD and its overlay panels. Initialize resets the panels, opens the welcome
 * panel and subscribes to player and submarine model events so the mode text, hull text, interact
 * button and control info follow the models. The two Show methods fade in a black screen over
 * unscaled time before showing their ending panel. Escape toggles a pause panel; it and the
 * welcome panel stop time and free the cursor, and ReturnToGame undoes both.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameWindow : Window
{
    [SerializeField] private float blackScreenFadeInDuration = 1.5f;
    [SerializeField] private GameObject interactButton;
    [SerializeField] private Text interactionModeText;
    [SerializeField] private Text hullDurabilityText;
    [SerializeField] private Text depthText;
    [SerializeField] private GameObject badEndingPanel;
    [SerializeField] private GameObject goodEndingPanel;
    [SerializeField] private Image blackScreenPanel;
    [SerializeField] private GameObject controlInfoGo;
    [SerializeField] private GameObject escapePanel;
    [SerializeField] private GameObject welcomePanel;
    [SerializeField] private AudioMixer audioMixer;

    private PlayerModel playerModel;
    private SubmarineModel submarineModel;

    [Zenject.Inject]
    public void Construct(PlayerModel playerModel, SubmarineModel submarineModel)
    {
        this.playerModel = playerModel;
        this.submarineModel = submarineModel;
    }

    protected override void Initialize()
    {
        Restart();

        OpenWelcomePanel();

        UpdateInteractionModeText();
        UpdateInteractionButtonState();
        UpdateControlInfoState();

        playerModel.NearbyInteractionSpotsChanged += OnNearbyInteractionSpotsChanged;
        playerModel.InteractionModeChanged += PlayerModel_InteractionModeChanged;
        submarineModel.HullDurabilityChanged += SubmarineModel_HullDurabilityChanged;
    }

    /// <summary>
    /// Removes the handlers Initialize added, so the models no longer call into this window once it
    /// is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        playerModel.NearbyInteractionSpotsChanged -= OnNearbyInteractionSpotsChanged;
        playerModel.InteractionModeChanged -= PlayerModel_InteractionModeChanged;
        submarineModel.HullDurabilityChanged -= SubmarineModel_HullDurabilityChanged;
    }

    private void OnNearbyInteractionSpotsChanged(object sender, System.EventArgs e)
    {
        UpdateInteractionButtonState();
    }

    private void PlayerModel_InteractionModeChanged(object sender, System.EventArgs e)
    {
        UpdateInteractionModeText();
        UpdateInteractionButtonState();
        UpdateControlInfoState();
    }

    private void UpdateControlInfoState()
    {
        controlInfoGo.SetActive(playerModel.CurInteractionMode == PlayerInteractionMode.Submarine);
    }

    private void SubmarineModel_HullDurabilityChanged(object sender, EventArgs e)
    {
        UpdateHullDurabilityText();
    }

    private void UpdateInteractionModeText()
    {
        interactionModeText.text = "Interaction Mode: " + playerModel.CurInteractionMode.ToString();
    }

    private void UpdateInteractionButtonState()
    {
        // The button shows only while the player is in Person mode and a Submarine interaction
        // spot is nearby.
        interactButton.SetActive(playerModel.CurInteractionMode == PlayerInteractionMode.Person && playerModel.NearbyInteractionSpots.Contains(PlayerInteractionMode.Submarine));
    }

    private void UpdateHullDurabilityText()
    {
        // Rounds up, so durability 99.1 shows as 100 and 0.2 shows as 1.
        hullDurabilityText.text = "Hull Durability: " + Mathf.CeilToInt(submarineModel.HullDurability).ToString();
    }

    public async UniTask ShowBadEnding()
    {
        var time = 0f;

        var col = blackScreenPanel.color;
        col.a = 0f;
        blackScreenPanel.color = col;
        blackScreenPanel.gameObject.SetActive(true);

        while (time < blackScreenFadeInDuration)
        {
            // Unscaled time is required because GameStarter sets timeScale to 0 before awaiting
            // this; scaled delta would stay 0 and the loop would never end. With a 1.5 s duration,
            // 0.75 s elapsed gives alpha 0.5.
            time += Time.unscaledDeltaTime;
            col.a = Mathf.Clamp01(time / blackScreenFadeInDuration);
            blackScreenPanel.color = col;
            await UniTask.Yield();
        }

        // Needed when blackScreenFadeInDuration is 0 or less, since the loop then never runs and
        // alpha would stay 0.
        col.a = 1f;
        blackScreenPanel.color = col;

        badEndingPanel.SetActive(true);
    }

    /// <summary>
    /// Same fade as ShowBadEnding, finishing on the good-ending panel instead.
    /// </summary>
    public async UniTask ShowGoodEnding()
    {
        var time = 0f;

        var col = blackScreenPanel.color;
        col.a = 0f;
        blackScreenPanel.color = col;
        blackScreenPanel.gameObject.SetActive(true);

        while (time < blackScreenFadeInDuration)
        {
            time += Time.unscaledDeltaTime;
            col.a = Mathf.Clamp01(time / blackScreenFadeInDuration);
            blackScreenPanel.color = col;
            await UniTask.Yield();
        }

        col.a = 1f;
        blackScreenPanel.color = col;

        goodEndingPanel.SetActive(true);
    }

    public void Restart()
    {
        badEndingPanel.SetActive(false);
        goodEndingPanel.SetActive(false);
        blackScreenPanel.gameObject.SetActive(false);

        UpdateInteractionButtonState();
        UpdateInteractionModeText();
        UpdateHullDurabilityText();
    }

    private void Update()
    {
        // Escape while the welcome panel is open only closes it; the return keeps the same key
        // press from also opening the escape panel below.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(welcomePanel.activeSelf)
            {
                ReturnToGame();
                return;
            }
        }

        // Escape is ignored once an ending panel is showing, leaving the ending's Space prompt in
        // control.
        if (Input.GetKeyDown(KeyCode.Escape) && !badEndingPanel.activeSelf && !goodEndingPanel.activeSelf)
        {
            if (!escapePanel.activeSelf)
            {
                OpenEscapePanel();
            }
            else
            {
                ReturnToGame();
            }
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void OpenEscapePanel()
    {
        // -80 dB on the mixer's exposed SfxVolume parameter silences effects while paused;
        // ReturnToGame sets it back to 0 dB.
        audioMixer.SetFloat("SfxVolume", -80f);

        escapePanel.SetActive(true);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
        Time.timeScale = 0f;
    }

    private void OpenWelcomePanel()
    {
        welcomePanel.SetActive(true);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
        Time.timeScale = 0f;
    }


    public void ReturnToGame()
    {
        // Closes both panels whichever was open, then restores time scale 1 and a hidden, locked
        // cursor.
        audioMixer.SetFloat("SfxVolume", 0f);

        escapePanel.SetActive(false);
        welcomePanel.SetActive(false);
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        Time.timeScale = 1f;
    }
}
