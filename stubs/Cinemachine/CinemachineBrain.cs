// Small stand-in for Cinemachine (not its code): the brain's default blend and a manual update that only records itself.
namespace Unity.Cinemachine
{
    public struct CinemachineBlendDefinition
    {
        public enum Styles
        {
            Cut,
            EaseInOut
        }

        public Styles Style;

        /// <summary>Blend duration in seconds.</summary>
        public float Time;

        public CinemachineBlendDefinition(Styles style, float time)
        {
            Style = style;
            Time = time;
        }
    }

    /// <summary>Moves no camera.</summary>
    public class CinemachineBrain : UnityEngine.MonoBehaviour
    {
        public CinemachineBlendDefinition DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);

        /// <summary>(SI) How many times ManualUpdate ran.</summary>
        public int ManualUpdateCount { get; private set; }

        /// <summary>(SI) DefaultBlend as it was at the last ManualUpdate.</summary>
        public CinemachineBlendDefinition LastManualUpdateBlend { get; private set; }

        public void ManualUpdate()
        {
            ManualUpdateCount++;
            LastManualUpdateBlend = DefaultBlend;
        }
    }
}
