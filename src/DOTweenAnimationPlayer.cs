using DG.Tweening;
using UnityEngine;

[AddComponentMenu("DOTween/DOTween Animation Player (ex)")]
// Удобный компонент игрока анимации DOTween для контроля из кода без создания Sequence
public class DOTweenAnimationPlayer : MonoBehaviour
{
    [SerializeField]
    private bool autoPlay = false;

    [SerializeField]
    private bool loop = true;

    Sequence sequence;

    [HideInInspector]
    public bool isPlaying;

    /// <summary>
    /// In Start, so the DOTweenAnimation on this object has had Awake and can return its tweens.
    /// </summary>
    void Start()
    {
        if (autoPlay)
        {
            this.Play();
        }
    }

    void Update()
    {
        if (sequence != null && isPlaying && sequence.IsPlaying() == false)
        {
            // Restarts the sequence once it stops playing, which also undoes a pause when looping,
            // until Stop; a single run that has finished can be played again.
            if (loop)
                sequence.Restart(true);
            else
                isPlaying = false;
        }
    }

    public void Play()
    {
        // Set below and cleared by Stop, so a second Play leaves the running sequence alone.
        if (isPlaying)
        {
            return;
        }

        DOTweenAnimation animation = GetComponent<DOTweenAnimation>();

        if (animation != null)
        {
            var tweens = animation.GetTweens();

            sequence = DOTween.Sequence();

            foreach (var tween in tweens)
            {
                sequence.Append(tween);
            }

            // Kept alive after completion so Restart and Rewind can reuse it; OnDestroy kills it.
            sequence.SetAutoKill(false);
            sequence.Restart(true);
            isPlaying = true;
        }
    }

    public void Stop()
    {
        if (sequence != null)
        {
            sequence.Rewind(true);
        }
        isPlaying = false;
    }

    void OnDestroy()
    {
        if (sequence != null)
        {
            sequence.Kill();
        }
    }
}
