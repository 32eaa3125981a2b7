// A stand-in for the Unity engine: the Input System's keyboard and mouse, driven by the player, and
// the scene manager (no scene files: a scene holds what code puts into it). See README.md.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        bool _down;
        int _pressedFrame = -1, _releasedFrame = -1;

        public bool isPressed => _down;
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.frameCount;

        /// <summary>Takes effect in the next frame.</summary>
        internal void Set(bool down)
        {
            if (down == _down) return;
            _down = down;
            if (down) _pressedFrame = Time.frameCount + 1;
            else _releasedFrame = Time.frameCount + 1;
        }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class AnyKeyControl
    {
        readonly Keyboard _keyboard;
        internal AnyKeyControl(Keyboard keyboard) { _keyboard = keyboard; }
        /// <summary>
        /// Counts only the keys this Keyboard declares as KeyControl properties, so a press of any
        /// other key never registers. Unity's anyKey covers every key on the keyboard.
        /// </summary>
        public bool wasPressedThisFrame => _keyboard.Keys().Any(k => k.wasPressedThisFrame);
    }

    public sealed class Vector2Control
    {
        /// <summary>
        /// Always reads zero here, for mouse position, mouse delta and stick alike, where Unity
        /// returns the control's current value.
        /// </summary>
        public Vector2 ReadValue() => Vector2.zero;
    }

    public sealed class DpadControl
    {
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public AnyKeyControl anyKey { get; }

        public Keyboard() { anyKey = new AnyKeyControl(this); }

        internal KeyControl[] Keys() => GetType().GetProperties()
            .Where(p => p.PropertyType == typeof(KeyControl)).Select(p => (KeyControl)p.GetValue(this)).ToArray();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
    }

    /// <summary>No gamepad is connected: current is null.</summary>
    public sealed class Gamepad
    {
        public static Gamepad current => null;
        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public Vector2Control leftStick { get; } = new Vector2Control();
        public DpadControl dpad { get; } = new DpadControl();
    }

    /// <summary>How the player names a key: an Input System key name without "Key", or leftButton.</summary>
    public static class Keys
    {
        public static ButtonControl Find(string name)
        {
            if (name == "leftButton") return Mouse.current.leftButton;
            var p = typeof(Keyboard).GetProperty(name + "Key");
            return p?.GetValue(Keyboard.current) as KeyControl
                ?? throw new ArgumentException("unknown key: " + name);
        }

        public static void Set(string name, bool down) => Find(name).Set(down);
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The event system's input from the Input System; the stand-in EventSystem reads the keys itself.</summary>
    public sealed class InputSystemUIInputModule : EventSystems.UIBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public string path { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Scene _active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        /// <summary>
        /// The path is built from the name alone, where Unity reports the scene asset's real path.
        /// </summary>
        internal static void SetActive(string name) => _active = new Scene { name = name, path = $"Assets/Scenes/{name}.unity" };
        internal static void FireLoaded() => sceneLoaded?.Invoke(_active, LoadSceneMode.Single);

        internal static void Reset()
        {
            _active = default;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        UnityAction _calls;
        public void AddListener(UnityAction call) => _calls += call;
        public void RemoveAllListeners() => _calls = null;
        public void Invoke() => _calls?.Invoke();
    }
}
