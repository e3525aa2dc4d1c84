using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExt
{
    public static void CenterPosition(this ScrollRect scrollRect, RectTransform element)
    {
        CenterPosition(scrollRect, element.anchoredPosition);
    }
    
    /// <summary>
    /// Takes absolute coordinates, assuming content that grows in one direction from its anchor.
    /// </summary>
    public static void CenterPosition(this ScrollRect scrollRect, Vector2 relativeToContentPosition)
    {
        var elementPosition = new Vector2(Mathf.Abs(relativeToContentPosition.x), Mathf.Abs(relativeToContentPosition.y));

        // Each axis is adjusted only when the content has a positive size delta along it.
        if (scrollRect.content.sizeDelta.x > 0)
        {
            float halfViewPortWidth = scrollRect.viewport.rect.width / 2;
            float maxWidth = scrollRect.content.rect.width - halfViewPortWidth;
            
            // Maps the element position between half a viewport from each end to 0..1, with 0 at
            // the left; e.g. viewport 200 and content 1000 give range 100..900, so x = 500 gives
            // 0.5.
            scrollRect.horizontalNormalizedPosition = Mathf.InverseLerp(halfViewPortWidth, maxWidth, elementPosition.x);    
        }
        
        if (scrollRect.content.sizeDelta.y > 0)
        {
            float halfViewPortWidth = scrollRect.viewport.rect.height / 2;
            float maxWidth = scrollRect.content.rect.height - halfViewPortWidth;
            
            // Inverted, since content grows down from the top and 1 is the top.
            scrollRect.verticalNormalizedPosition = 1 - Mathf.InverseLerp(halfViewPortWidth, maxWidth, elementPosition.y);
        }
    }
}
