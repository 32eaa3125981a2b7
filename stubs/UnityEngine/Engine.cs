// A stand-in for the Unity engine: the frame loop and what the host (the player) drives. Not part of
// the engine's own surface; the game never calls it. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Fixed frames of 1/30 s.</summary>
        public const float FrameSeconds = 1f / 30f;

        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> Invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> Doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<string> Drawn = new List<string>();
        static string _pendingScene;

        /// <summary>Where Debug.Log lines and caught exceptions go.</summary>
        public static Action<string> Log = Console.WriteLine;
        public static string DataPath = "";
        public static string PersistentDataPath = "";
        /// <summary>The label part of a GUI button the player clicks; consumed by the button it matches.</summary>
        public static string PendingGuiClick;

        /// <summary>Destroys everything and starts the clock and input from zero.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToList()) DestroyNow(go);
            Objects.Clear(); Behaviours.Clear(); Coroutines.Clear(); Invokes.Clear(); Doomed.Clear(); Drawn.Clear();
            _pendingScene = null;
            PendingGuiClick = null;
            SceneManager.Reset();
            Time.Reset();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            EventSystems.EventSystem.current = null;
        }

        /// <summary>
        /// Makes the scene active and runs the game's [RuntimeInitializeOnLoadMethod]s around its load:
        /// BeforeSceneLoad, the scene's sceneLoaded, then AfterSceneLoad.
        /// </summary>
        public static void Boot(string scene, Assembly game)
        {
            SceneManager.SetActive(scene);
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            foreach (var (m, a) in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad))
                Guard(() => m.Invoke(null, null));
            Guard(SceneManager.FireLoaded);
            foreach (var (m, a) in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad))
                Guard(() => m.Invoke(null, null));
        }

        /// <summary>One frame, in the engine's order.</summary>
        public static void Frame()
        {
            // Every frame advances the clock by exactly FrameSeconds, 1/30 s, whatever real time
            // has passed; in Unity, Time.deltaTime follows how long each real frame took.
            Time.Step(FrameSeconds);
            Drawn.Clear();
            foreach (var b in Live())
                if (!b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in Live()) if (b.started) Call(b, "Update");
            foreach (var c in Coroutines.ToList()) if (Due(c)) Step(c);
            Coroutines.RemoveAll(c => c.done);
            foreach (var inv in Invokes.Where(i => i.at <= Time.time).ToList())
            {
                Invokes.Remove(inv);
                if (inv.owner) Call(inv.owner, inv.method);
            }
            foreach (var b in Live()) if (b.started) Call(b, "LateUpdate");
            foreach (var g in Live().OfType<Graphic>().Where(g => g.dirty)) Guard(g.Rebuild);
            // OnGUI runs once per frame here. Unity calls OnGUI several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (var b in Live()) Call(b, "OnGUI");
            foreach (var d in Doomed.Where(d => d.at <= Time.time).ToList())
            {
                Doomed.Remove(d);
                DestroyNow(d.obj);
            }
            if (_pendingScene != null)
            {
                var scene = _pendingScene;
                _pendingScene = null;
                foreach (var go in Objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(go);
                SceneManager.SetActive(scene);
                Time.timeSinceLevelLoad = 0f;
                Guard(SceneManager.FireLoaded);
            }
        }

        public static void Quit() => Guard(Application.FireQuitting);

        /// <summary>What the last frame showed: OnGUI's boxes, labels and [buttons], then visible UI text.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var line in Drawn) sb.AppendLine(line);
            foreach (var go in Hierarchy().Where(g => g.activeInHierarchy && !Faded(g)))
            {
                string text = null;
                if (go.GetComponent<Text>() is Text t && t.enabled) text = t.text;
                if (go.GetComponent<TMPro.TMP_Text>() is TMPro.TMP_Text tmp && tmp.enabled) text = tmp.VisibleText;
                text = StripTags(text ?? "");
                if (text.Trim().Length > 0) sb.AppendLine(text);
            }
            return sb.ToString();
        }

        /// <summary>Text drawn fully transparent, or under a CanvasGroup at alpha 0, shows nothing.</summary>
        static bool Faded(GameObject go)
        {
            if (go.GetComponent<Graphic>() is Graphic g && g.color.a <= 0.01f) return true;
            return go.transform.GetComponentInParent<CanvasGroup>() is CanvasGroup cg && cg.alpha <= 0.01f;
        }

        internal static string StripTags(string s) => Regex.Replace(s, "<[^>]*>", "");

        /// <summary>Clicks an interactable UI Button whose label contains the text; false when none is shown.</summary>
        public static bool ClickUiButton(string text)
        {
            var button = Hierarchy().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Button>())
                .FirstOrDefault(b => b != null && b.IsInteractable() && b.GetComponentsInChildren<Graphic>()
                    .Any(l => StripTags((l as Text)?.text ?? (l as TMPro.TMP_Text)?.text ?? "").Contains(text)));
            if (button == null) return false;
            EventSystems.EventSystem.current?.SetSelectedGameObject(button.gameObject);
            Guard(button.onClick.Invoke);
            return true;
        }

        internal static void Drew(string line) => Drawn.Add(line);

        internal static IEnumerable<GameObject> AllObjects() => Objects.Where(g => !g.destroyed).ToList();

        static IEnumerable<GameObject> Hierarchy()
        {
            IEnumerable<GameObject> Walk(Transform t) => new[] { t.gameObject }.Concat(t.children.SelectMany(Walk));
            return Objects.Where(g => !g.destroyed && g.transform.parent == null).SelectMany(g => Walk(g.transform)).ToList();
        }

        static List<MonoBehaviour> Live() => Behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled).ToList();

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        /// <summary>The object and every child whose activeInHierarchy changed with it.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (nowActive) Wake(c);
                else
                {
                    if (c.enabled && c.awoken) Call(c, "OnDisable");
                    StopCoroutines(c);
                }
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static RectTransform ToRect(Transform old)
        {
            var rt = new RectTransform
            {
                gameObject = old.gameObject,
                localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale,
            };
            var go = old.gameObject;
            go.components[go.components.IndexOf(old)] = rt;
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rt;
            rt.parentRef = old.parentRef;
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child.parentRef = rt;
            old.destroyed = true;
            return rt;
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            if (b.destroyed) return;
            var type = b.GetType();
            if (!Methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Methods[(type, method)] = m;
            }
            if (m != null) Guard(() => m.Invoke(b, null));
        }

        /// <summary>An exception out of a game method is printed and play goes on, as in the engine.</summary>
        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Log($"{e.GetType().Name}: {e.Message.Split('\n')[0]}\n  {e.StackTrace?.Split('\n')[0].Trim()}");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Log($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in Coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        static bool Due(Coroutine c)
        {
            if (c.done || !c.owner) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= c.resumeAt;
                case Coroutine other: return other.done;
                // Any other yielded value, null included, resumes in the coroutine pass of a later
                // frame, after Update. Unity treats some yields differently: WaitForEndOfFrame
                // resumes at the end of the frame it was yielded in, and WaitForFixedUpdate
                // resumes after the physics step.
                default: return c.yieldedFrame < Time.frameCount;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done && c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool moved = false;
                Guard(() => moved = top.MoveNext());
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                c.yieldedFrame = Time.frameCount;
                if (c.wait is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                if (c.wait is WaitForSecondsRealtime wr) c.resumeAt = Time.unscaledTime + wr.seconds;
                return;
            }
            c.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => Invokes.Add((owner, method, Time.time + delay));

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            Doomed.Add((obj, Time.time + delay));
        }

        internal static void LoadScene(string name) => _pendingScene = name;

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) if (!(c is Transform)) DestroyNow(c);
                go.transform.parentRef?.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                Objects.Remove(go);
                return;
            }
            if (obj is Component comp && !(obj is Transform))
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    if (mb.awoken) Call(mb, "OnDestroy");
                    StopCoroutines(mb);
                    Behaviours.Remove(mb);
                }
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        /// <summary>A copy of the object and its children, its components' fields copied as they are.</summary>
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name + "(Clone)");
            copy.SetActive(false);
            copy.tag = source.tag;
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                // Every instance field of each component is copied as it stands, private ones
                // included. A field that refers to the source or to one of its children still
                // refers to that original in the copy. Unity's Instantiate copies only serialized
                // fields and points references inside the cloned hierarchy at the matching copies.
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(n, f.GetValue(c));
                if (n is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
                n.gameObject = copy;
                copy.components.Add(n);
                if (n is MonoBehaviour b) Behaviours.Add(b);
            }
            foreach (var child in source.transform.children.ToList()) Clone(child.gameObject, copy.transform);
            copy.SetActive(source.activeSelf);
            return copy;
        }
    }
}
