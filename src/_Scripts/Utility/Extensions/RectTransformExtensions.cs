/*
 * Finds the anchored position that places a RectTransform just outside the root canvas on a chosen
 * side. It measures the rect's bounds at its shown position in root-canvas space and works out how
 * far the facing edge must travel to clear the canvas edge. It then converts that distance into
 * the parent's local units.
 */
using _Scripts.UI;
using UnityEngine;

namespace _Scripts.Utility.Extensions
{
    public static class RectTransformExtensions
    {
        public static Vector2 GetHiddenPosition(
            this RectTransform rect,
            SlideDirection direction,
            Vector2 shownAnchoredPos)
        {
            Canvas.ForceUpdateCanvases();

            var canvas = rect.GetComponentInParent<Canvas>(true);
            // Without a canvas there is nothing to measure against, so the shown position is
            // returned and the panel does not move.
            if (canvas == null) return shownAnchoredPos;

            RectTransform canvasRT = canvas.rootCanvas.GetComponent<RectTransform>();
            RectTransform parentRT = rect.parent as RectTransform;

            Vector2 originalPos = rect.anchoredPosition;
            // The rect is moved to the shown position only while the bounds are measured, then
            // restored, so callers see no change in its position.
            rect.anchoredPosition = shownAnchoredPos;

            Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasRT, rect);

            rect.anchoredPosition = originalPos;

            float dx = 0f;
            float dy = 0f;

            switch (direction)
            {
                case SlideDirection.Right:
                    // Example: with a canvas xMax of 960 and the panel's left edge at 200, dx is
                    // 760, which places the panel's left edge exactly on the right canvas edge.
                    dx = canvasRT.rect.xMax - bounds.min.x;
                    break;
                case SlideDirection.Left:
                    dx = canvasRT.rect.xMin - bounds.max.x;
                    break;
                case SlideDirection.Top:
                    dy = canvasRT.rect.yMax - bounds.min.y;
                    break;
                case SlideDirection.Bottom:
                    dy = canvasRT.rect.yMin - bounds.max.y;
                    break;
            }

            // The anchored position is in parent units, so canvas distances are divided by the
            // parent-to-canvas scale ratio; a parent at half the canvas scale turns dx 760 into
            // 1520.
            Vector2 parentToCanvasScale = new Vector2(
                parentRT.lossyScale.x / canvasRT.lossyScale.x,
                parentRT.lossyScale.y / canvasRT.lossyScale.y
            );

            return shownAnchoredPos + new Vector2(dx / parentToCanvasScale.x, dy / parentToCanvasScale.y);
        }
    }
}
