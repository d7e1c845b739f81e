/*
 * Switches a CanvasGroup fully on or off in one call. Alpha, raycast blocking and interactability
 * are set together, so a hidden group is invisible and ignores input. SetState(true) matches Show,
 * and SetState(false) matches Hide.
 */
using UnityEngine;

namespace _Scripts.Utility.Extensions
{
    public static class CanvasGroupExtensions
    {
        public static void Show(this CanvasGroup group)
        {
            group.alpha = 1f;
            group.blocksRaycasts = true;
            group.interactable = true;
        }

        public static void Hide(this CanvasGroup group)
        {
            group.alpha = 0f;
            group.blocksRaycasts = false;
            group.interactable = false;
        }

        public static void SetState(this CanvasGroup group, bool isActive)
        {
            group.alpha = isActive ? 1f : 0f;
            group.blocksRaycasts = isActive;
            group.interactable = isActive;
        }
    }
}
