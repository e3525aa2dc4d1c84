/*
 * Plays an engine sound while the player is piloting the submarine. The volume and pitch ease
 * toward targets set by how hard the movement axes are pushed.
 */
using Telranex;
using UnityEngine;
using Zenject;

public class ThrustSoundPlayer : MonoBehaviour
{
    [SerializeField] private float changeSoundSpeed = 1f;
    [SerializeField] private float maxVolume = 0.2f;
    [SerializeField] private FloatRange pitchRange = new FloatRange(0.8f, 1f);

    private PlayerModel playerModel;

    private AudioSource audioSource;

    [Inject]
    public void Construct(PlayerModel playerModel)
    {
        this.playerModel = playerModel;

        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        float volumeMultiplier;

        if (playerModel.CurInteractionMode == PlayerInteractionMode.Submarine)
        {
            float vertical = Input.GetAxis("Vertical");
            float horizontal = Input.GetAxis("Horizontal");

            // Full input on both axes gives a magnitude of about 1.41, which is clamped to 1, so
            // the volume target never exceeds maxVolume.
            volumeMultiplier = Mathf.Clamp01(new Vector2(vertical, horizontal).magnitude);
        }
        else
        {
            volumeMultiplier = 0f;
        }

        // MoveTowards changes each value by at most changeSoundSpeed per second. Volume and pitch
        // use the same step.
        audioSource.volume = Mathf.MoveTowards(audioSource.volume, volumeMultiplier * maxVolume, changeSoundSpeed * Time.deltaTime);
        // With no input, the pitch settles at the bottom of the range. Away from the submarine,
        // the volume fades to silence.
        audioSource.pitch = Mathf.MoveTowards(audioSource.pitch, Mathf.Lerp(pitchRange.min, pitchRange.max, volumeMultiplier), changeSoundSpeed * Time.deltaTime);
    }
}
