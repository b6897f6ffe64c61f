// Stand-in of the Unity engine (UnityEngine): the player loop. The host calls Engine.Frame once a
// frame; it runs Start, OnMouseOver, Update, coroutines, legacy animation, LateUpdate, end-of-frame
// work and deferred destroys, and the script messages in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static int sceneDepth;
        static readonly List<Component> sceneAwake = new List<Component>();
        static UnitySynchronizationContext context;

        /// <summary>Set by Application.Quit: the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) => gameObjects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed).ToArray();
        internal static IEnumerable<Component> AllComponents(bool includeInactive)
            => components.Where(c => !c.destroyed && c.gameObject != null && (includeInactive || c.gameObject.activeInHierarchy)).ToArray();
        internal static int RootIndex(Transform t) => gameObjects.Where(g => !g.destroyed && g.transform.parent == null).Select(g => g.transform).ToList().IndexOf(t);

        /// <summary>Builds a scene: objects made inside get Awake and OnEnable only when it ends,
        /// once their fields are set, as a loaded Unity scene does.</summary>
        public static void BuildScene(Action build)
        {
            sceneDepth++;
            try { build(); }
            finally { sceneDepth--; }
            if (sceneDepth > 0) return;
            var list = sceneAwake.ToList();
            sceneAwake.Clear();
            foreach (var c in list)
            {
                if (c.destroyed || c.awoken || !c.gameObject.activeInHierarchy) continue;
                Awake(c);
                if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
            }
        }

        /// <summary>Destroys every object at once and resets time, input, the plugged-in microphones
        /// and the quit request.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            gameObjects.Clear();
            components.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            Microphone.Reset();
            Screen.SetResolution(1920, 1080, false);
            QuitRequested = false;
            context = new UnitySynchronizationContext();
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void ComponentAdded(Component c)
        {
            components.Add(c);
            if (sceneDepth > 0) { sceneAwake.Add(c); return; }
            if (!c.gameObject.activeInHierarchy) return;
            Awake(c);
            if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
        }

        static void Awake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Call(c, "Awake");
        }

        // The object's subtree became active: Awake what was never awoken, then OnEnable.
        static void Activate(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(false).ToList())
            {
                var list = g.components.ToList();
                foreach (var c in list) Awake(c);
                foreach (var c in list)
                    if (c is Behaviour b && b.enabled && !c.destroyed && g.activeInHierarchy) Call(c, "OnEnable");
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(true).ToList())
                foreach (var c in g.components.ToList())
                {
                    if (c is MonoBehaviour m) Coroutines.StopAll(m);
                    if (c is Behaviour b && b.enabled && c.awoken) Call(c, "OnDisable");
                }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (sceneDepth > 0) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (sceneDepth > 0 || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { Awake(b); Call(b, "OnEnable"); }
            else Call(b, "OnDisable");
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.parent?.children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m) Coroutines.StopAll(m);
                    if (c is Behaviour b && b.enabled && c.awoken && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
                    if (c.awoken) Call(c, "OnDestroy");
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray())
                if (c.awoken && !(c is Transform)) Call(c, "OnDestroy");
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        /// <summary>One frame of the player loop, deltaTime seconds long.</summary>
        public static void Frame(float deltaTime)
        {
            // This frame has no physics step, no collision or trigger messages, no OnGUI and no
            // rendering, all of which Unity's player loop runs.
            Time.Advance(deltaTime);
            foreach (var m in Behaviours())
                if (!m.started && m.isActiveAndEnabled)
                {
                    m.started = true;
                    var result = Call(m, "Start");
                    if (result is System.Collections.IEnumerator routine) m.StartCoroutine(routine);
                }
            // FixedUpdate runs exactly once per frame whatever deltaTime is, unlike Unity, which
            // runs it zero or more times to keep a fixed timestep.
            foreach (var m in Behaviours()) if (m.started && m.isActiveAndEnabled) Call(m, "FixedUpdate");
            SendMouseEvents();
            foreach (var m in Behaviours()) if (m.started && m.isActiveAndEnabled) Call(m, "Update");
            context?.RunPending();
            Coroutines.Resume(false);
            Animation.ApplyAll();
            foreach (var m in Behaviours()) if (m.started && m.isActiveAndEnabled) Call(m, "LateUpdate");
            Coroutines.Resume(true);
            RunDestroys();
            Input.EndFrame();
        }

        // OnMouseOver to the object whose enabled 2D collider is under the pointer, seen through the main camera.
        static void SendMouseEvents()
        {
            // Unity also sends OnMouseEnter, OnMouseExit, OnMouseDown, OnMouseUp and OnMouseDrag
            // and tests 3D colliders, while this stub sends only OnMouseOver.
            var cam = Camera.main;
            var hit = cam == null ? default : Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit) SendMessage(hit.collider.gameObject, "OnMouseOver", null);
        }

        static IEnumerable<MonoBehaviour> Behaviours() => components.OfType<MonoBehaviour>().Where(m => !m.destroyed).ToArray();

        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time);
            foreach (var (obj, _) in due) DestroyNow(obj);
            components.RemoveAll(c => c.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        internal static void SendMessage(GameObject go, string method, object value)
        {
            foreach (var c in go.components.ToArray())
            {
                // A component with no matching method is skipped without any message, whereas
                // Unity's SendMessage by default logs an error when no component receives the
                // message.
                var m = FindMessage(c.GetType(), method, value == null ? 0 : 1);
                if (m != null) Invoke(c, m, value == null ? null : new[] { value });
            }
        }

        static MethodInfo FindMessage(Type type, string name, int args = 0)
        {
            var key = (type, args == 0 ? name : name + "/1");
            if (messageCache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        internal static object Call(Component c, string message)
        {
            var m = FindMessage(c.GetType(), message);
            return m == null ? null : Invoke(c, m, null);
        }

        static object Invoke(Component c, MethodInfo m, object[] args)
        {
            try { return m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
    }
}
