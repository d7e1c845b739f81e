// Stand-in for Unity's Input System keyboard: no registry serves it. The host sets which keys are
// down each frame; a key was pressed this frame when it is down now and was not the frame before.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        static readonly string[] KeyNames = { "a", "d", "w", "left", "right", "up", "enter", "space", "r" };
        public static Keyboard current { get; } = new();
        readonly Dictionary<string, KeyControl> _keys = new();

        Keyboard()
        {
            foreach (var name in KeyNames) _keys[name] = new KeyControl();
        }

        public KeyControl aKey => _keys["a"];
        public KeyControl dKey => _keys["d"];
        public KeyControl wKey => _keys["w"];
        public KeyControl leftArrowKey => _keys["left"];
        public KeyControl rightArrowKey => _keys["right"];
        public KeyControl upArrowKey => _keys["up"];
        public KeyControl enterKey => _keys["enter"];
        public KeyControl spaceKey => _keys["space"];
        public KeyControl rKey => _keys["r"];

        /// <summary>The host's call before each frame: the names of the keys held down.</summary>
        public void SetKeysDown(ICollection<string> down)
        {
            foreach (var (name, key) in _keys)
            {
                key.wasPressedThisFrame = down.Contains(name) && !key.isPressed;
                key.isPressed = down.Contains(name);
            }
        }
    }

    public class KeyControl
    {
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame { get; internal set; }
    }
}
