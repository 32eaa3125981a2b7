// A stand-in for the Unity engine: time, logging, application settings, randomness, the immediate
// GUI (recorded, not drawn), and rendering, audio and physics as plain data. See README.md.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Step(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            unscaledTime += seconds;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = timeSinceLevelLoad = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log(message?.ToString());
        public static void LogWarning(object message) => Engine.Log("Warning: " + message);
        public static void LogError(object message) => Engine.Log("Error: " + message);
    }

    public static class Application
    {
        public static string dataPath => Engine.DataPath;
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static event Action quitting;
        internal static void FireQuitting() => quitting?.Invoke();
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.Windowed;

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            // Unity applies a new resolution only once the current frame ends. This stub changes
            // width and height at once.
            fullScreenMode = mode;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Random
    {
        static System.Random _rng = new System.Random();
        public static void InitState(int seed) => _rng = new System.Random(seed);
        public static float value => (float)_rng.NextDouble();
        /// <summary>min inclusive, max exclusive.</summary>
        public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
        /// <summary>Both ends inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public bool wordWrap;
        public int fontSize;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; wordWrap = other.wordWrap; fontSize = other.fontSize; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    /// <summary>Records what is drawn this frame; a button returns true in the frame the player clicks it.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Box(Rect position, string text) { if (!string.IsNullOrEmpty(text)) Engine.Drew(text); }
        public static void Label(Rect position, string text) => Engine.Drew(text);
        public static void Label(Rect position, string text, GUIStyle style) => Engine.Drew(text);
        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text)
        {
            Engine.Drew($"[{text}]");
            // A click is matched by substring against the button text, and the first button that
            // matches consumes it. Unity matches the pointer position against the rect.
            if (Engine.PendingGuiClick == null || !text.Contains(Engine.PendingGuiClick)) return false;
            Engine.PendingGuiClick = null;
            return true;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// No pixels are kept: SetPixel and Apply do nothing here, unlike Unity, which stores and
        /// uploads them.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it cannot find. This stub always makes a new Shader
        /// with that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// The value is dropped here. In Unity, setting the main color property this way also
        /// changes color.
        /// </summary>
        public void SetColor(string name, Color value) { }
    }

    public sealed class Font : Object { }

    public static class Resources
    {
        /// <summary>A built-in asset such as the default font, as an empty object of that name.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
    }

    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// main looks only at the first camera found and gives null unless that one is tagged and
    /// enabled. Unity looks past cameras that are untagged.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindFirstObjectByType<Camera>() is Camera c && c.tag == "MainCamera" && c.enabled
            ? c : null;
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Plays nothing.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        /// <summary>
        /// isPlaying stays true until Stop, even for a clip that would have ended in Unity.
        /// PlayDelayed also ignores its delay.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
        public void Stop() => isPlaying = false;
    }

    public sealed class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class CapsuleCollider : Collider { }
    public sealed class SphereCollider : Collider { }

    /// <summary>No physics: a move adds the horizontal motion and the controller stays grounded.</summary>
    public sealed class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded => true;

        public void Move(Vector3 motion)
        {
            // Upward motion is kept and downward motion is clamped to zero. Unity's Move also
            // resolves collisions.
            if (enabled) transform.position += new Vector3(motion.x, Mathf.Max(0f, motion.y), motion.z);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public static Vector3 gravity => new Vector3(0f, -9.81f, 0f);

        /// <summary>There is no physics scene, so a ray finds nothing.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return false;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public struct TextGenerationSettings
    {
        public bool richText;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    /// <summary>No layout engine: it generates no glyphs.</summary>
    public sealed class TextGenerator
    {
        public System.Collections.Generic.IList<UICharInfo> characters { get; } = new System.Collections.Generic.List<UICharInfo>();
        public bool Populate(string str, TextGenerationSettings settings) => true;
    }

    public static class RectTransformUtility
    {
        /// <summary>No layout engine: a point is inside no rectangle.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = default;
            return false;
        }
    }
}
