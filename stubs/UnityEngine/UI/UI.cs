// Stand-in for Unity's engine (not Unity's code): UI graphics, texts and scroll rects that hold what scripts set.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color graphicColor = Color.white;

        /// <summary>Changing the colour marks the vertices dirty.</summary>
        public virtual Color color
        {
            get => graphicColor;
            set
            {
                if (graphicColor == value)
                {
                    return;
                }
                graphicColor = value;
                SetVerticesDirty();
            }
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public float horizontalNormalizedPosition { get; set; }

        public float verticalNormalizedPosition { get; set; }
    }

    /// <summary>Collects no geometry: nothing in the stand-in draws UI.</summary>
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }
}

namespace UnityEngine.Events
{
    // Imported by UISingleton and DG_Attach, which call nothing in it; a namespace needs a type to exist.
    public delegate void UnityAction();
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
