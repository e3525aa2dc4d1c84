/*
 * Drives an animated value bar: a main Image shows the settled value, while optional increase and
 * decrease layers, each a fill Image directly under a mask Image, show the gap between current and
 * target. SetValue records a target and starts a change clock; Update then calls CalculateSpeed
 * and UpdateBarValue to move CurValue toward it at a fraction-per-second speed shaped by an
 * optional curve and delay, and UpdateBarFill redraws the layers. SetPotentialValue overlays a
 * preview on the same layers, UpdateValueTextAndIcon shows the target as text, and BlinkUpdate
 * pulses blinkImage while the current percent is under blinkThreshold.
 */
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Telranex.UI
{
    /// <summary>
    /// Полоска со значением (барик HP, барик выносливости и т.п.)
    /// </summary>
    public class Bar : MonoBehaviour
    {
        /// <summary>
        /// Sentinel for changeStartTime meaning no change is in progress; SetValue starts a new
        /// clock only while changeStartTime equals it.
        /// </summary>
        const float notInitializedStartTime = 0f;

        /// <summary>
        /// Chooses scaled or unscaled time for the Time and DeltaTime properties, which feed both
        /// the value animation and blinking.
        /// </summary>
        public enum UpdateType
        {
            Default,
            UnscaledTime
        }

        /// <summary>
        /// Picks the text format in UpdateValueTextAndIcon; None hides the text object, and only
        /// ValueAndIcon shows the icon.
        /// </summary>
        public enum ValueDisplay
        {
            None,
            Value,
            ValueAndIcon,
            Percent,
            Ratio
        }

        [Tooltip("Режим обновления. По-умолчанию используется стандартная дельта времени (которая в меню скейлится до 0). " +
                 "UnscaledTime - дельта времени не скейлится (соответственно обновление продолжается даже в сцене " +
                 "меню и т.п.)")]

        [SerializeField] UpdateType updateType;

        [Tooltip("Изменение скорости увеличения бара по функции от времени")]
        [SerializeField]
        bool _useIncreaseCurve;

        [Tooltip("Функция, в соответствии с которой изменяется скорость увеличения бара. По оси Х - время, по оси Y " +
                 "- доля скорости decreaseSpeed")]
        [SerializeField]

        AnimationCurve _increaseCurve;

        [Tooltip("Изменение скорости падения значения бара по функции от времени")]
        [SerializeField]
        bool _useDecreaseCurve;

        [Tooltip("Функция, в соответствии с которой изменяется скорость падения значения бара. По оси Х - время, по " +
                 "оси Y - доля скорости increaseSpeed")]
        [SerializeField]
        
        AnimationCurve _decreaseCurve;

        [SerializeField]
        Image mainMask;

        [SerializeField] Image valueIcon;

        [SerializeField] TextMeshProUGUI valueText;

        [Tooltip("Маска для подложки увеличения (сама подложка ищется внутри иерархии данной маски). FillOrigin должен " +
                 "быть противоположен тому, который у подложки увеличения")]
        [SerializeField]
        Image increaseMask;

        [Tooltip("Маска для подложки падения (сама подложка ищется внутри иерархии данной маски). FillOrigin должен быть " +
                 "противоположен тому, который у подложки падения")]
        [SerializeField]
        Image decreaseMask;

        [SerializeField] Image blinkImage;

        [Tooltip("Маска для основной подложки, либо сама подложка (в случае отсутствия маски)")]
        [SerializeField]
        ValueDisplay valueDisplay = ValueDisplay.Value;

        [Tooltip("Округление до данного значения")]
        [SerializeField]
        float rounding = 1f;

        [Tooltip("Скорость увеличения бара в долях в секунду (speed = 1 означает полный бар за секунду)")]
        [SerializeField]
        float _increaseSpeed = 1f;

        [Tooltip("Пауза перед тем, как текущее значение бара начнёт изменяться в сторону целевого при наличии подложки роста")]
        [SerializeField]
        float increaseDelay = .5f;

        [Tooltip("Скорость падения значения бара в долях в секунду")]
        [SerializeField]
        float _decreaseSpeed = 1f;

        /// <summary>
        /// Compared against CurValuePerc, so this is a percent of MaxValue, not an absolute value.
        /// </summary>
        [Tooltip("Порог значения, ниже которого включается мигание")]
        [Range(0, 100)]
        [SerializeField]
        float blinkThreshold = 5f;

        [Tooltip("Частота мигания")]
        [SerializeField]
        float blinkTime = 1f;

        [Tooltip("Цвет мигания")]
        [SerializeField]
        Color blinkColor = Color.red;

        [Tooltip("Синхронизация мигания всех баров")]
        [SerializeField]
        bool synchronizeBlink = true;

        [Tooltip("Включать\\выключать мигание, только когда заканчивается период, что даёт плавное, но отложенное " +
                 "включение и выключение мигания (имеется в виду, что мигание всех баров синхронизировано, что " +
                 "может приводить к включению мигания сразу на высокой непрозрачности, если данная опция выключена)")]
        [SerializeField]
        bool blinkPeriods = true;

        /// <summary>
        /// Lets Start, Update and both setters all call Initialize; whichever runs first does the
        /// setup, and the rest return at once.
        /// </summary>
        bool isInitialized;

        /// <summary>
        /// Found in Initialize as the first Image directly under the matching mask; null when there
        /// is no mask or no such child, and every use checks for that.
        /// </summary>
        Image decreaseFill;
        Image increaseFill;

        /// <summary>
        /// When the current change began, on the clock chosen by updateType; curves and the
        /// increase delay are read against time elapsed since this.
        /// </summary>
        float changeStartTime;

        /// <summary>
        /// Last values written to the text, so the text is reassigned only when the rounded number
        /// changes.
        /// </summary>
        float prevTextTargetValue;
        float prevTextMaxValue;

        /// <summary>
        /// blinkImage's color captured at initialization; blinking lerps away from it and restores
        /// it when off.
        /// </summary>
        Color startBlinkColor;
        bool targetBlinkState;
        /// <summary>
        /// Phase within the blink period, from 0 to 1.
        /// </summary>
        float normalizedBlinkTime;
        float prevNormalizedBlinkTime;
        bool isBlinkInitialized;

        /// <summary>
        /// Set by the last SetValue call; false skips increaseDelay for that change.
        /// </summary>
        bool delayEnabled = true;

        // Public section
        public Image MainMask => mainMask;
        public Image DecreaseMask => decreaseMask;
        public Image IncreaseMask => increaseMask;

        /// <summary>
        /// Drawn value, moved toward TargetValue each Update; it starts at 100 of 100, so a bar
        /// never set shows full.
        /// </summary>
        public float CurValue { get; private set; } = 100f;

        /// <summary>
        /// Доля заполнения полоски от 0 до 1
        /// </summary>
        public float CurValuePart => MaxValue == 0f ? 1f : CurValue / MaxValue;
        /// <summary>
        /// Percent form used by blinking; with MaxValue 0 the part is 1, so this reads 100.
        /// </summary>
        public float CurValuePerc => CurValuePart * 100f;

        public float TargetValue { get; private set; } = 100f;
        public float TargetValuePart => MaxValue == 0f ? 1f : TargetValue / MaxValue;
        public float TargetValuePerc => TargetValuePart * 100f;
        public float MaxValue { get; private set; } = 100f;

        /// <summary>
        /// Preview drawn by UpdateBarFill over the normal layers while IsPotentialValueActive; it
        /// changes neither TargetValue nor the text.
        /// </summary>
        public float PotentialValue { get; private set; } = 100f;
        public bool IsPotentialValueActive { get; private set; }

        public bool UseDecreaseCurve => _useDecreaseCurve;
        public bool UseIncreaseCurve => _useIncreaseCurve;

        // Private section
        float DecreaseSpeed => _decreaseSpeed;
        AnimationCurve DecreaseCurve => _decreaseCurve;
        
        float IncreaseSpeed => _increaseSpeed;
        AnimationCurve IncreaseCurve => _increaseCurve;

        /// <summary>
        /// Both clocks follow updateType; with Default, a timeScale of 0 freezes animation and
        /// blinking.
        /// </summary>
        float Time => updateType == UpdateType.Default ? UnityEngine.Time.time : UnityEngine.Time.unscaledTime;
        float DeltaTime => updateType == UpdateType.Default ? UnityEngine.Time.deltaTime : UnityEngine.Time.unscaledDeltaTime;

        /// <summary>
        /// A direction animates only when its mask exists and its GameObject is itself active;
        /// otherwise SetValue jumps in that direction.
        /// </summary>
        bool HasSmoothIncrease => increaseMask != null && increaseMask.gameObject.activeSelf;
        bool HasSmoothDecrease => decreaseMask != null && decreaseMask.gameObject.activeSelf;

        void Start()
        {
            Initialize();
        }

        void OnDestroy()
        {
            BlinkOnDestroy();
        }

        /// <summary>
        /// Sets every layer to the current fraction, with masks at the complement, so the bar shows
        /// CurValue with no visible gap before any change.
        /// </summary>
        void Initialize()
        {
            if (isInitialized)
                return;

            mainMask.enabled = true;
            mainMask.fillAmount = CurValuePart;

            UpdateValueTextAndIcon();

            if (decreaseMask != null)
            {
                // Only a direct child counts as the fill: GetComponentsInChildren also returns the
                // mask itself and deeper descendants, and inactive objects are included.
                decreaseFill = decreaseMask.GetComponentsInChildren<Image>(true)
                    .FirstOrDefault(x => x != decreaseMask && x.transform.parent == decreaseMask.transform);

                if (decreaseFill != null)
                {
                    decreaseFill.enabled = true;
                    decreaseFill.fillAmount = CurValuePart;
                }

                decreaseMask.fillAmount = 1f - CurValuePart;
            }

            if (increaseMask != null)
            {
                increaseFill = increaseMask.GetComponentsInChildren<Image>(true)
                    .FirstOrDefault(x => x != increaseMask && x.transform.parent == increaseMask.transform);

                if (increaseFill != null)
                {
                    increaseFill.enabled = true;
                    increaseFill.fillAmount = CurValuePart;
                }

                increaseMask.fillAmount = 1f - CurValuePart;
            }

            changeStartTime = notInitializedStartTime;

            BlinkInitialize();

            isInitialized = true;
        }
        
        /// <summary>
        /// Jumps with no animation, collapsing each gap layer to the same fraction as the main
        /// fill.
        /// </summary>
        public void SetValueInstantly(float value, float maxValue)
        {
            Initialize();
            
            CurValue = value;
            MaxValue = maxValue;
            TargetValue = value;
            // No change is in progress after a jump, so the next one starts its own clock.
            changeStartTime = notInitializedStartTime;

            mainMask.fillAmount = TargetValuePart;

            if (decreaseFill != null)
                decreaseFill.fillAmount = TargetValuePart;

            if (decreaseMask != null)
                decreaseMask.fillAmount = 1f - TargetValuePart;

            if (increaseFill != null)
                increaseFill.fillAmount = TargetValuePart;

            if (increaseMask != null)
                increaseMask.fillAmount = 1f - TargetValuePart;

            UpdateValueTextAndIcon();
        }

        public void SetValue(float value, float maxValue, bool withoutDelay = false)
        {
            Initialize();
            
            delayEnabled = !withoutDelay;
            
            var prevCurValuePart = CurValuePart;
            TargetValue = value;
            MaxValue = maxValue;
            // Rescales CurValue so the drawn fraction stays put: at 50 of 100, a new maximum of
            // 200 makes CurValue 100, still half.
            CurValue = MaxValue * prevCurValuePart;

            // With no layer for the direction of travel there is nothing to show the gap in, so
            // the change is applied at once.
            if ((value < CurValue && !HasSmoothDecrease) || (value > CurValue && !HasSmoothIncrease))
            {
                SetValueInstantly(value, maxValue);
                return;
            }

            // The clock starts only when no change is already running, so retargeting
            // mid-animation keeps the curve and delay progress instead of restarting them.
            if (!Mathf.Approximately(CurValue, TargetValue) && Mathf.Approximately(changeStartTime, notInitializedStartTime))
                changeStartTime = Time;

            // Text shows the new target right away while the fill catches up in Update.
            UpdateValueTextAndIcon();
        }

        public void SetPotentialValue(float potentialValue)
        {
            PotentialValue = potentialValue;
            IsPotentialValueActive = true;

            // Redraws at once so the preview appears even when no change is animating.
            UpdateBarFill();
            UpdateValueTextAndIcon();
        }

        public void RemovePotentialValue()
        {
            if (IsPotentialValueActive)
            {
                IsPotentialValueActive = false;

                // Only the fill is redrawn; the text depends on TargetValue, which the preview
                // never changes.
                UpdateBarFill();
            }
        }

        /// <summary>
        /// Public and self-initializing, so it works even before Start; fill and text are refreshed
        /// only on frames where the value still differs from the target.
        /// </summary>
        public void Update()
        {
            Initialize();
            BlinkUpdate(Time, DeltaTime);

            if (!Mathf.Approximately(CurValue, TargetValue))
            {
                // Calculate speed and update value
                var speed = CalculateSpeed(Time);
                UpdateBarValue(speed, DeltaTime);

                UpdateBarFill();
                UpdateValueTextAndIcon();
            }
        }

        /// <summary>
        /// Вычисление скорости изменения полоски в зависимости от разницы между текущим и целевым значением
        /// </summary>
        /// <param name="time">Текущее время</param>
        float CalculateSpeed(float time)
        {
            // Change direction, decrease = true, increase = false
            var isDecrease = TargetValue < CurValue;
            float speed;

            // Seconds since this change started; curves are sampled at this elapsed time.
            var timeFromChangeStart = time - changeStartTime;

            // Calculate speed depending on change direction and curve usage
            if (isDecrease)
            {
                if (UseDecreaseCurve)
                {
                    // Clamped to 0..1, so the curve can only scale the base speed down; a curve at
                    // 0 holds the bar still.
                    var curveCoef = Mathf.Clamp01(DecreaseCurve.Evaluate(timeFromChangeStart));
                    speed = DecreaseSpeed * curveCoef;
                }
                else
                {
                    speed = DecreaseSpeed;
                }
            }
            else
            {
                // The delay applies only to increases and only with an increase mask; once it
                // passes, the curve clock is shifted to start at 0, e.g. with delay 0.5, 0.8 s
                // after the start the curve is read at 0.3.
                if (increaseMask != null && increaseDelay > 0f && delayEnabled)
                {
                    if (timeFromChangeStart < increaseDelay)
                        return 0f;

                    timeFromChangeStart -= increaseDelay;
                }

                if (UseIncreaseCurve)
                {
                    var curveCoef = Mathf.Clamp01(IncreaseCurve.Evaluate(timeFromChangeStart));
                    speed = IncreaseSpeed * curveCoef;
                }
                else
                {
                    speed = IncreaseSpeed;
                }
            }

            return speed;
        }

        /// <summary>
        /// Обновление значения полоски на основе скорости и дельты времени
        /// </summary>
        void UpdateBarValue(float speed, float deltaTime)
        {
            // Moves in fractions of the bar, so speed 1 fills the whole bar in one second whatever
            // MaxValue is, and MoveTowards never overshoots: from 0.8 toward 0.5 at speed 1 with
            // deltaTime 0.02 gives 0.78.
            var newPartValue = Mathf.MoveTowards(CurValuePart, TargetValuePart, speed * deltaTime);
            CurValue = newPartValue * MaxValue;

            // Snaps float error near the top so a full bar reads exactly MaxValue.
            if (Mathf.Approximately(CurValue, MaxValue))
                CurValue = MaxValue;

            // Если полоска достигла нужного значения
            if (Mathf.Approximately(CurValue, TargetValue) && changeStartTime != notInitializedStartTime)
                changeStartTime = notInitializedStartTime;
        }

        /// <summary>
        /// Заполнение полоски и её подложек
        /// </summary>
        void UpdateBarFill()
        {
            // Both masks are zeroed first so the layer for the direction not in use draws nothing.
            if (increaseMask != null)
                increaseMask.fillAmount = 0f;

            if (decreaseMask != null)
                decreaseMask.fillAmount = 0f;

            // Going down, the main fill jumps to the target and the decrease fill keeps the old
            // value; going up, the main fill stays at current and the increase fill shows the
            // target. Example: 80 to 50 of 100 gives main 0.5, decrease fill 0.8, decrease mask
            // 0.5.
            var isDecrease = TargetValue < CurValue;
            mainMask.fillAmount = isDecrease ? TargetValuePart : CurValuePart;

            var fill = isDecrease ? decreaseFill : increaseFill;
            var mask = isDecrease ? decreaseMask : increaseMask;

            if (fill != null)
                fill.fillAmount = isDecrease ? CurValuePart : TargetValuePart;

            // The mask gets the complement of the lower edge; with the opposite fill origin its
            // tooltip asks for, it covers from the far end down to that edge, leaving the band
            // between the two values.
            if (mask != null)
                mask.fillAmount = 1f - (isDecrease ? TargetValuePart : CurValuePart);

            // A preview above the target uses the increase layer; one at or below it uses the
            // decrease layer.
            var isPotentialIncrease = IsPotentialValueActive && PotentialValue > TargetValue;

            if (IsPotentialValueActive)
            {
                var potentialValuePart = MaxValue != 0f ? (PotentialValue / MaxValue) : 1f;

                var potentialFill = isPotentialIncrease ? increaseFill : decreaseFill;
                var potentialMask = isPotentialIncrease ? increaseMask : decreaseMask;

                // True when the preview runs against a running animation, or when the bar is idle
                // or rising and the preview is lower; the band is then offset from the drawn
                // current fraction. Example: falling from 80 to 50 with potential 60 gives diff
                // 0.1, increase fill 0.9 and increase mask 0.2.
                if (isDecrease == isPotentialIncrease)
                {
                    var diffValue = PotentialValue - TargetValue;
                    var diffPart = MaxValue != 0f ? (diffValue / MaxValue) : 1f;
                    var newFillPart = CurValuePart + diffPart;

                    if (potentialFill != null)
                        potentialFill.fillAmount = isPotentialIncrease ? newFillPart : CurValuePart;

                    if (potentialMask != null)
                        potentialMask.fillAmount = 1f - (isPotentialIncrease ? CurValuePart : newFillPart);
                }
                else
                {
                    // Otherwise the preview uses its absolute fraction: idle at 50 of 100 with
                    // potential 70 gives increase fill 0.7 and increase mask 0.5.
                    if (potentialFill != null)
                        potentialFill.fillAmount = isPotentialIncrease ? potentialValuePart : CurValuePart;

                    if (potentialMask != null)
                        potentialMask.fillAmount = 1f - (isPotentialIncrease ? CurValuePart : potentialValuePart);
                }
            }
        }

        /// <summary>
        /// Обновление значения и иконки
        /// </summary>
        void UpdateValueTextAndIcon()
        {
            // Starts from the cached values so a mode that skips a field, such as None, carries
            // the old cache forward.
            var textTargetValue = prevTextTargetValue;
            var textMaxValue = prevTextMaxValue;

            if (valueDisplay == ValueDisplay.Value || valueDisplay == ValueDisplay.ValueAndIcon)
            {
                textTargetValue = RoundValue(TargetValue);

                if (textTargetValue != prevTextTargetValue && valueText != null)
                    valueText.text = textTargetValue.ToString();
            }
            else if (valueDisplay == ValueDisplay.Percent)
            {
                textTargetValue = RoundValue(TargetValuePerc);

                if (textTargetValue != prevTextTargetValue && valueText != null)
                    valueText.text = $"{textTargetValue}%";
            }
            else if (valueDisplay == ValueDisplay.Ratio)
            {
                textTargetValue = RoundValue(TargetValue);
                // The maximum is shown unrounded in Ratio mode: 7.3 of 10 with rounding 1 reads
                // 8/10.
                textMaxValue = MaxValue;

                if ((textTargetValue != prevTextTargetValue || textMaxValue != prevTextMaxValue) && valueText != null)
                    valueText.text = $"{textTargetValue}/{textMaxValue}";
            }

            prevTextTargetValue = textTargetValue;
            prevTextMaxValue = textMaxValue;

            // Active state is changed only when it differs from what the mode needs, so SetActive
            // is not called every frame.
            if (valueText != null && valueText.gameObject.activeSelf == (valueDisplay == ValueDisplay.None))
                valueText.gameObject.SetActive(valueDisplay != ValueDisplay.None);

            if (valueIcon != null && valueIcon.gameObject.activeSelf != (valueDisplay == ValueDisplay.ValueAndIcon))
                valueIcon.gameObject.SetActive(valueDisplay == ValueDisplay.ValueAndIcon);
        }

        /// <summary>
        /// Rounds up to the next multiple of rounding: with rounding 1, 7.3 gives mod 0.3, then 7
        /// plus 1 is 8; -7.3 gives mod -0.3 and stays at -7, since the C# remainder keeps the sign
        /// of the dividend.
        /// </summary>
        public float RoundValue(float value)
        {
            var mod = value % rounding;

            value -= mod;

            if (mod > 0f)
                value += rounding;

            return value;
        }

        // Bar blink

        public bool CurBlinkState { get; private set; }
        public float BlinkThresholdPerc => blinkThreshold;
        bool IsValueBelowBlinkThreshold => CurValuePerc < blinkThreshold;

        /// <summary>
        /// Blinking is enabled only when blinkImage is set; its starting color is the one blinking
        /// returns to.
        /// </summary>
        void BlinkInitialize()
        {
            if (blinkImage != null)
            {
                startBlinkColor = blinkImage.color;
                isBlinkInitialized = true;
            }
        }

        void BlinkOnDestroy()
        {
        }

        void BlinkUpdate(float time, float deltaTime)
        {
            // A zero period is skipped because the phase math below divides by blinkTime.
            if (!isBlinkInitialized || Mathf.Approximately(blinkTime, 0f))
                return;

            // Keeps targetBlinkState equal to whether the current percent is under the threshold.
            if (targetBlinkState != CurValuePerc < blinkThreshold)
                targetBlinkState = !targetBlinkState;

            prevNormalizedBlinkTime = normalizedBlinkTime;

            var isNewPeriodBeginning = false;

            if (synchronizeBlink)
            {
                // The phase comes from the clock itself, so all bars on the same time source blink
                // in step; a drop back to a smaller phase marks a new period.
                normalizedBlinkTime = (time % blinkTime) / blinkTime;
                isNewPeriodBeginning = prevNormalizedBlinkTime > normalizedBlinkTime;
            }
            else if (!synchronizeBlink)
            {
                // Otherwise each bar keeps its own phase, advanced by deltaTime and wrapped once
                // it passes 1.
                normalizedBlinkTime += deltaTime / blinkTime;
                if (normalizedBlinkTime > 1f)
                {
                    normalizedBlinkTime -= 1f;
                    isNewPeriodBeginning = true;
                }
            }

            // With blinkPeriods, the state flips only at a period start, where the pulse sits at
            // the start color, so blinking begins and ends without a jump; without it, the state
            // follows the threshold every frame.
            if (blinkPeriods && isNewPeriodBeginning || !blinkPeriods)
            {
                if (!CurBlinkState)
                {
                    if (targetBlinkState || IsValueBelowBlinkThreshold)
                        CurBlinkState = true;
                }

                if (CurBlinkState && !targetBlinkState && !IsValueBelowBlinkThreshold)
                    CurBlinkState = false;
            }

            if (!CurBlinkState)
            {
                blinkImage.color = startBlinkColor;
                return;
            }

            float valueBlinkTime;

            // Triangle pulse: phase 0 to 0.5 ramps the weight from 0 to 1 and 0.5 to 1 ramps it
            // back, so phases 0.25 and 0.75 both give 0.5.
            if (normalizedBlinkTime >= 0f && normalizedBlinkTime < .5f)
                valueBlinkTime = Mathf.InverseLerp(0, .5f, normalizedBlinkTime);
            else
                valueBlinkTime = Mathf.InverseLerp(1f, .5f, normalizedBlinkTime);

            blinkImage.color = Color.Lerp(startBlinkColor, blinkColor, valueBlinkTime);
        }
    }
}
