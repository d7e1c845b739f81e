// Stand-in for Unity's UI package (UnityEngine.UI, EventSystems and Events): no registry serves
// it. Canvases, canvas groups and graphics hold their values; RectTransformUtility does the
// rectangle maths; a Button clicks through pointer events only while active and interactable.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.TryGetComponent(out Canvas c)) root = c;
                return root;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Unity's version makes every canvas rebuild its pending layout
        /// and geometry at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>Bounds of the child and everything under it, in the root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            Bounds? bounds = null;
            foreach (var rt in child.GetComponentsInChildren<RectTransform>())
            {
                var r = rt.rect;
                foreach (var corner in new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMax), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMin) })
                {
                    Vector3 p = root.InverseTransformPoint(rt.TransformPoint(corner));
                    var b = bounds ?? new Bounds { min = p, max = p };
                    b.Encapsulate(p);
                    bounds = b;
                }
            }
            return bounds ?? default;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public bool interactable = true;
        public UnityEvent onClick { get; } = new();

        /// <summary>
        /// Ignores eventData.button and any parent CanvasGroup's interactable flag. Unity's Button
        /// clicks only for the left button, and only when its canvas groups allow interaction.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left }
        public InputButton button;
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
