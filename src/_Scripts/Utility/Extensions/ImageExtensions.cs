/*
 * Shows or hides an Image by setting only its color alpha to 1 or 0, leaving the RGB values
 * unchanged.
 */
using UnityEngine.UI;

namespace _Scripts.Utility.Extensions
{
    public static class ImageExtensions
    {
        public static void SetVisible(this Image image, bool isVisible)
        {
            var color = image.color;
            float targetAlpha = isVisible ? 1f : 0f;
            image.color = new UnityEngine.Color(color.r, color.g, color.b, targetAlpha);
        }
    }
}
