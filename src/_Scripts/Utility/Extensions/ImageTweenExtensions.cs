/*
 * DOTween fade helpers for Image that return the tween so callers can chain or await it. Each
 * helper first completes any running tween on the image.
 */
using DG.Tweening;
using UnityEngine.UI;

namespace _Scripts.Utility.Extensions
{
    public static class ImageTweenExtensions
    {
        public static Tween DoFadeIn(this Image target, float toAlpha = 1f, float time = 0.5f, Ease ease = Ease.OutSine)
        {
            target.DOKill(true);
            // Forcing alpha to 0 makes the fade-in always start fully transparent, whereas
            // DoFadeOut fades from the image's current alpha.
            target.SetVisible(false);
            
            return target
                .DOFade(toAlpha, time)
                .SetEase(ease);
        }

        public static Tween DoFadeOut(this Image target, float toAlpha = 0f, float time = 0.5f, Ease ease = Ease.OutSine)
        {
            target.DOKill(true);
            
            return target
                .DOFade(toAlpha, time)
                .SetEase(ease);
        }
    }
}
