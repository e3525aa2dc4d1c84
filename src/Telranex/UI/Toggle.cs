/*
 * Base for a two-state button whose image swaps between onSprite and offSprite. Initialization
 * through IInitializableUI takes StartState, runs the subclass hook, then draws; SetState and
 * Switch store the state, notify OnSwitch, then redraw. SetState calls OnSwitch even when the
 * state is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telranex.UI
{
    public abstract class Toggle : MonoBehaviour, IInitializableUI
    {
        [SerializeField] Sprite onSprite;
        [SerializeField] Sprite offSprite;
        [SerializeField] Image toggleImage;

        protected bool IsToggleOn { get; private set; }

        protected abstract bool StartState { get; }

        void IInitializableUI.OnInitializeUI()
        {
            IsToggleOn = StartState;
            OnInitializeUI();

            UpdateUI();
        }

        protected abstract void OnInitializeUI();

        protected void UpdateUI()
        {
            toggleImage.sprite = IsToggleOn ? onSprite : offSprite;
        }

        public void Switch()
        {
            SetState(!IsToggleOn);
        }

        public void SetState(bool state)
        {
            IsToggleOn = state;
            OnSwitch(IsToggleOn);

            UpdateUI();
        }

        protected abstract void OnSwitch(bool isToggleOn);
    }
}
