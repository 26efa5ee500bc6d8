// Stand-in only (no Unity counterpart): drives the engine stand-in in place of Unity's player loop.
// The host program and the tests use it; the game's scripts never do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Exception> exceptions = new List<Exception>();
        internal static bool buildingAsset, noGraphics = Environment.GetCommandLineArgs().Contains("-nographics");
        internal static string activeScene = "", pendingScene;
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static bool building;
        static readonly List<Action> inputs = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Everything Debug wrote, in order.</summary>
        public static readonly List<string> Logs = new List<string>();
        /// <summary>Exceptions thrown by scripts; Unity logs them and carries on, and so does this loop.</summary>
        public static IReadOnlyList<Exception> Exceptions => exceptions;
        /// <summary>Whether SystemInfo reports no graphics device, as with the -nographics flag.</summary>
        public static bool NoGraphics { get => noGraphics; set => noGraphics = value; }
        public static bool EchoLogs = true;
        /// <summary>The text each object's OnGUI drew with GUI.Label in the last frame.</summary>
        public static readonly Dictionary<GameObject, string> Labels = new Dictionary<GameObject, string>();
        internal static MonoBehaviour current;

        /// <summary>Forgets every object, scene, input and network state: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            pendingDestroy.Clear();
            exceptions.Clear();
            deferred.Clear();
            inputs.Clear();
            Logs.Clear();
            Labels.Clear();
            building = buildingAsset = false;
            activeScene = "";
            pendingScene = null;
            Time.time = 0;
            Time.frameCount = 0;
            ClearInput();
            Input.held.Clear();
            Input.axes.Clear();
            Input.mousePosition = Vector3.zero;
            EventSystems.EventSystem.current = null;
            EventSystems.EventSystem.pointerOverUI = false;
            SceneManagement.SceneManager.Clear();
            Resources.cache.Clear();
            Mirror.NetworkLoop.Reset();
            PlayFab.PlayFabClientAPI.Reset();
        }

        /// <summary>Builds objects as a scene loader does: every Awake runs after the whole (outermost) build.</summary>
        public static void BuildScene(Action build)
        {
            bool outer = !building;
            building = true;
            try { build(); }
            finally { building = !outer; }
            if (!outer) return;
            var awake = deferred.ToList();
            deferred.Clear();
            Wake(awake);
        }

        /// <summary>Objects created inside make up a prefab asset: no scene, no lifecycle, kept on scene loads.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool was = buildingAsset;
            buildingAsset = true;
            try { return build(); }
            finally { buildingAsset = was; }
        }

        /// <summary>Runs one frame: input, network, Start, Update, coroutines, LateUpdate, OnGUI, then destruction and scene loading.</summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach (Action input in inputs.ToList()) input();
            inputs.Clear();
            Mirror.NetworkLoop.Tick();
            PlayFab.PlayFabClientAPI.Tick();
            foreach (MonoBehaviour b in Live().Where(b => !b.started).ToList())
                if (b.isActiveAndEnabled && !b.started) { b.started = true; Call(b, "Start"); }
            ForEach("Update");
            foreach (MonoBehaviour b in Live().ToList())
                foreach (Coroutine co in b.coroutines.ToList())
                    if (b.isActiveAndEnabled && b.coroutines.Contains(co) && co.Step()) b.coroutines.Remove(co);
            ForEach("LateUpdate");
            Labels.Clear();
            ForEach("OnGUI");
            ClearInput();
            DestroyPending();
            if (pendingScene != null) LoadPendingScene();
        }

        /// <summary>Runs frames until the condition holds; false when it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
                if (i > 30) System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        public static void PressKey(KeyCode key) => inputs.Add(() => Input.down.Add(key));
        public static void HoldKey(KeyCode key, bool held) => inputs.Add(() => { if (held) Input.held.Add(key); else Input.held.Remove(key); });
        public static void SetAxis(string name, float value) => inputs.Add(() => Input.axes[name] = value);
        public static void SetMouse(float x, float y) => inputs.Add(() => Input.mousePosition = new Vector3(x, y, 0));
        public static void PressMouse() => inputs.Add(() => Input.mouseDown = true);
        public static void SetPointerOverUI(bool over) => inputs.Add(() => EventSystems.EventSystem.pointerOverUI = over);

        public static IEnumerable<GameObject> Objects => objects.Where(g => g).ToList();
        public static GameObject Find(string name) => objects.FirstOrDefault(g => g && g.name == name);

        static void ClearInput()
        {
            Input.down.Clear();
            Input.mouseDown = false;
        }

        static IEnumerable<MonoBehaviour> Live() =>
            objects.Where(g => g.live).SelectMany(g => g.components).OfType<MonoBehaviour>();

        static void ForEach(string method)
        {
            foreach (MonoBehaviour b in Live().ToList())
                if (b.started && b.isActiveAndEnabled) Call(current = b, method);
        }

        internal static void Write(string message)
        {
            Logs.Add(message);
            if (EchoLogs) Console.WriteLine(message);
        }

        internal static void Wake(IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (!b.gameObject.live || !b.gameObject.activeInHierarchy) continue;
                if (building && !b.awoken) { deferred.Add(b); continue; }
                if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            }
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void DestroyPending()
        {
            var list = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (Object o in list) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                // OnDisable is not called before OnDestroy here, while Unity calls it for an
                // active, enabled behaviour.
                if (c is MonoBehaviour m) m.coroutines.Clear();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void LoadPendingScene()
        {
            string scene = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keep).ToList()) DestroyNow(go);
            activeScene = scene;
            SceneManagement.SceneManager.Raise(scene);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void Clear() => sceneLoaded = null;
        internal static void Raise(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        /// <summary>
        /// Only the name is recorded; the switch comes at the end of the current Frame, which
        /// destroys unkept root objects and raises sceneLoaded, and this stub builds no scene
        /// contents itself, unlike Unity.
        /// </summary>
        public static void LoadScene(string sceneName) => EngineLoop.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = EngineLoop.activeScene };
    }
}
