/*
 * Lists four directions, top, bottom, left and right, for a slide.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace _Scripts.UI
{
    public enum SlideDirection
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
