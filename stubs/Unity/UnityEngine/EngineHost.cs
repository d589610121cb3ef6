// Stand-in for the Unity player loop: UnityEngine.Time and the host-facing API UnityEngine.EngineHost (not a Unity
// type) with which a program plays the engine's part: it registers scenes and prefabs, steps frames, sets input.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixedStep;
        internal static float frameDelta;
        /// <summary>Scaled time of this frame (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// What the host (stubs/Host, tests) uses to run the game in this engine stand-in.
    /// Scene build: SceneManager.LoadScene destroys what is not DontDestroyOnLoad and runs the registered builder. While it
    /// runs, no Awake/OnEnable is sent; afterwards the engine fills the null serialized fields (public or [SerializeField],
    /// not [HideInInspector]) of the game's components on the built objects with blank placeholders, as a deserialized scene
    /// would: GameObject → a new child object; an engine component (Text, Image, Transform…) → a new child object holding it;
    /// a game component type with exactly one instance in the owner's own hierarchy, or else among the live scene objects
    /// → that instance, else a new inactive child object holding it (woken when the code activates it), itself filled; an asset (Sprite, AudioClip…) → a new blank one named after the field; string → "";
    /// a [Serializable] class → a new filled instance; List/array of those → PlaceholderCount elements (empty for other
    /// element types). Fields the builder already set are kept. Then the active objects get Awake/OnEnable, sceneLoaded is
    /// raised, and Start comes before the first Update. Objects made by code at run time keep null fields, as in Unity.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<string> sceneOrder = new List<string>();
        internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static float fixedAccumulator;
        static bool quitSent;

        /// <summary>Animator clip events: state name → the methods its clip calls (read by Animator).</summary>
        public static readonly Dictionary<string, string[]> ClipEvents = new Dictionary<string, string[]>();

        /// <summary>States whose clip does not loop: it plays once and holds, so its events are sent once per entry into the state.</summary>
        public static readonly HashSet<string> OnceStates = new HashSet<string>();

        /// <summary>Set by Application.Quit: the host should end.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The last exception logged (by Debug.LogException, e.g. one thrown in a message or coroutine and caught by the engine).</summary>
        public static Exception LastException { get; internal set; }

        /// <summary>How many blank elements a placeholder-filled List/array field gets (default 4).</summary>
        public static int PlaceholderCount = 4;

        /// <summary>Optional hook asked first for each null serialized field being filled: (field, owner object) → value, or null for the default placeholder.</summary>
        public static Func<FieldInfo, GameObject, object> FieldPlaceholder;

        /// <summary>Wait (real time, up to this many seconds) at the start of each frame for HTTP requests in flight, so replies arrive within a frame as on a fast network. 0 = don't wait.</summary>
        public static float NetworkWaitSeconds = 15f;

        /// <summary>Registers the builder of a scene (build index = registration order); it creates the scene's objects and components.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        /// <summary>Registers the builder of a prefab for Resources.Load&lt;GameObject&gt;(path); it returns the prefab's root object.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { prefabs[path] = build; }

        /// <summary>Registers the methods an Animator state's clip calls as events (sent to the behaviours on the animator's object that have them); adds to those of the same state name on other objects.</summary>
        public static void RegisterClipEvents(string stateName, params string[] methodNames) { ClipEvents[stateName] = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Union(ClipEvents.TryGetValue(stateName, out var known) ? known : new string[0], methodNames)); }

        /// <summary>Loads a scene now (outside a frame), e.g. the first scene.</summary>
        public static void LoadScene(string name) { SceneManager.Load(name); }

        /// <summary>
        /// Runs one frame of deltaTime seconds (unscaled): scene loads due, time, FixedUpdate steps with 2D physics and
        /// triggers, Start, Update, coroutines, animators (clip events), LateUpdate, end-of-frame coroutines, destroys, input reset.
        /// </summary>
        public static void Step(float deltaTime)
        {
            // Destroy called between frames (by the host's tap/click) completes before the next frame, as it would at the end of the frame it ran in.
            Engine.ProcessDestroys();
            WaitForNetwork();
            SceneManager.Process();
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.frameDelta = deltaTime * Time.timeScale;
            Time.time += Time.frameDelta;
            Time.frameCount++;
            Input.BeginFrame();

            Engine.RunStarts();
            fixedAccumulator += Time.frameDelta;
            for (int i = 0; fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0; i++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                if (i >= 10) { fixedAccumulator = 0; break; }
                Time.inFixedStep = true;
                try
                {
                    Engine.Broadcast("FixedUpdate", true);
                    Physics2D.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.inFixedStep = false; }
            }
            Engine.RunStarts();
            Engine.Broadcast("Update", true);
            Engine.RunCoroutines(false);
            Animator.UpdateAll();
            Engine.Broadcast("LateUpdate", true);
            Engine.RunCoroutines(true);
            Engine.ProcessDestroys();
            if (QuitRequested && !quitSent) { quitSent = true; Engine.Broadcast("OnApplicationQuit", false); }
            Input.EndFrame();
        }

        /// <summary>Runs frames of the given delta until the given game seconds (scaled) have passed, or the game asked to quit.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-4f && !QuitRequested) Step(deltaTime);
        }

        /// <summary>
        /// Starts over in the same process (for tests): destroys every object (DontDestroyOnLoad ones and prefab templates too),
        /// drops pending loads, destroys and coroutines, forgets loaded resources and the PlayerPrefs read from the file, and
        /// resets time, input and QuitRequested. Registered scenes, prefabs and clip events are kept.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in Engine.objects.ToArray())
                if (go.transform.parentTransform == null) Engine.DestroyNow(go);
            Engine.ProcessDestroys();
            Engine.Clear();
            SceneManager.pending = null;
            SceneManager.loading.Clear();
            Resources.Clear();
            PlayerPrefs.Reload();
            Time.time = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.frameDelta = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Input.keysDown.Clear();
            Input.buttonDown = Input.buttonUp = Input.buttonHeld = false;
            fixedAccumulator = 0;
            QuitRequested = quitSent = false;
            LastException = null;
        }

        /// <summary>True while an HTTP request is in flight.</summary>
        public static bool NetworkBusy { get { lock (WWW.pending) return WWW.pending.Exists(t => !t.IsCompleted); } }

        /// <summary>Sends OnApplicationPause(paused) to the active behaviours, as when the app goes to/returns from the background.</summary>
        public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", false, paused); }

        /// <summary>Sends OnApplicationQuit (once) to the active behaviours.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            if (!quitSent) { quitSent = true; Engine.Broadcast("OnApplicationQuit", false); }
        }

        /// <summary>Makes GetKeyDown(key) true for the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }

        /// <summary>Moves the mouse (screen pixels) and presses (true) or releases (false) the left button during the next frame.</summary>
        public static void SetMouse(Vector3 screenPosition, bool? button = null)
        {
            Input.mousePosition = screenPosition;
            if (button == true) Input.buttonDown = true;
            if (button == false) Input.buttonUp = true;
        }

        /// <summary>The first active, enabled instance of the component type (for the host's `tap`), or null.</summary>
        public static T FindActive<T>() where T : Component { return (T)FindActive(typeof(T)); }
        public static Component FindActive(Type type)
        {
            foreach (var o in Engine.FindAll(type, false))
                if (o is Component c && (!(c is Behaviour b) || b.enabled)) return c;
            return null;
        }

        /// <summary>All live scene objects (active or not; no prefab templates), in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects { get { return Engine.LiveObjects(); } }

        /// <summary>Fills the null serialized fields of the game components on the object and its children (as a scene load does) and wakes them if active.</summary>
        public static void Fill(GameObject go)
        {
            var built = Engine.BeginBuild();
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) built.Add(t.gameObject);
            Engine.EndBuild(built, true);
        }

        /// <summary>A type by its name or full name across the loaded assemblies (game types first).</summary>
        public static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                foreach (var t in all)
                    if (t != null && (t.FullName == name || t.Name == name) && (found == null || Engine.IsGameType(t) && !Engine.IsGameType(found))) found = t;
            }
            return types[name] = found;
        }

        internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null; }

        static void WaitForNetwork()
        {
            Task[] tasks;
            lock (WWW.pending) { tasks = WWW.pending.ToArray(); WWW.pending.RemoveAll(t => t.IsCompleted); }
            if (NetworkWaitSeconds > 0 && tasks.Length > 0) Task.WaitAll(tasks, TimeSpan.FromSeconds(NetworkWaitSeconds));
        }
    }
}
