// Stand-in for the Unity player loop: the live objects, messages by name, frames at a fixed step,
// destruction, Instantiate's copy, scene loading through the host's builder, and the printed output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each Step advances the clock by this fixed 1/30 s, whereas in Unity the frame time
        /// follows the real time each frame took.
        /// </summary>
        public const float FrameStep = 1f / 30f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<(float time, Action action)> _later = new List<(float, Action)>();
        static int _deferDepth;
        static (string name, LoadSceneMode mode)? _pendingLoad;

        /// <summary>While true, new GameObjects are prefab assets: outside the scene, never awoken.</summary>
        public static bool BuildingAsset { get; set; }
        /// <summary>The host's scene builder: builds the named scene's objects and answers false if it has no builder for it.</summary>
        public static Func<string, bool> SceneBuilder { get; set; }
        /// <summary>Everything the game prints (logs, sounds, scene switches), one line each.</summary>
        public static readonly List<string> Output = new List<string>();
        public static bool Echo { get; set; }
        public static int ExceptionCount { get; private set; }
        public static event Action OnReset;
        public static event Action OnLateFrame;

        public static void Print(string line)
        {
            Output.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        internal static void ReportException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            ExceptionCount++;
            var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Print($"exception: {e.GetType().Name}: {e.Message} {at}");
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        // ---------- messages ----------
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            return _methods[(type, name)] = m;
        }

        internal static bool HasMessage(MonoBehaviour b, string name) => FindMessage(b.GetType(), name) != null;

        internal static void Send(MonoBehaviour b, string name)
        {
            var m = FindMessage(b.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(b, null);
                // Any message that returns an IEnumerator is started as a coroutine here, whereas
                // Unity allows this only for some messages, such as Start, and rejects it for
                // Awake and Update.
                if (r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (Exception e) { ReportException(e); }
        }

        internal static void SendToObject(GameObject go, string name)
        {
            foreach (var b in go._components.OfType<MonoBehaviour>().ToList())
                if (!b._destroyed && b.enabled) Send(b, name);
        }

        // ---------- life cycle ----------
        static void Wake(MonoBehaviour b)
        {
            if (b._destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b._awoken) { b._awoken = true; Send(b, "Awake"); }
            if (!b._destroyed && b.enabled && !b._onEnableSent && b.gameObject.activeInHierarchy) { b._onEnableSent = true; Send(b, "OnEnable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour b) || c.gameObject._isAsset) return;
            if (_deferDepth > 0) _pendingAwake.Add(b);
            else Wake(b);
        }

        /// <summary>Defers Awake and OnEnable while a scene or a copy is being put together, as loading does.</summary>
        public static void BeginBuild() => _deferDepth++;
        public static void EndBuild()
        {
            if (--_deferDepth > 0) return;
            var list = _pendingAwake.ToList();
            _pendingAwake.Clear();
            foreach (var b in list) Wake(b);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go._isAsset) return;
            foreach (var t in go.transform.SelfAndDescendants().ToList())
            {
                if (t.gameObject != go && !t.gameObject._activeSelf) continue;
                foreach (var b in t.gameObject._components.OfType<MonoBehaviour>().ToList())
                {
                    if (_deferDepth > 0 && _pendingAwake.Contains(b)) continue;
                    if (active) Wake(b);
                    else Disable(b);
                }
            }
        }

        static void Disable(MonoBehaviour b)
        {
            if (b._onEnableSent) { b._onEnableSent = false; Send(b, "OnDisable"); }
            b.StopAllCoroutines();
        }

        internal static void EnabledChanged(Behaviour be)
        {
            if (!(be is MonoBehaviour b) || !b._awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Disable(b);
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed) return;
            if (!immediate) { if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj); return; }
            if (obj is GameObject go)
            {
                foreach (var t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (var c in t.gameObject._components.ToList()) DestroyComponent(c);
                    t.gameObject._destroyed = true;
                    Objects.Remove(t.gameObject);
                }
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Transform tr) Destroy(tr.gameObject, true);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject?._components.Remove(c); }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b.gameObject.activeInHierarchy) Disable(b);
                b.StopAllCoroutines();
                if (b._awoken) Send(b, "OnDestroy");
            }
            c._destroyed = true;
        }

        internal static void Later(float time, Action action) => _later.Add((time, action));

        // ---------- Instantiate ----------
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in AllFields(original.GetType(), typeof(Object))) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            var wasAsset = BuildingAsset;
            BuildingAsset = false;
            BeginBuild();
            try
            {
                var root = CloneTree(srcGo.transform, map);
                root.gameObject.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
                root.SetParent(parent, false);
                if (position.HasValue) root.position = position.Value;
                if (rotation.HasValue) root.rotation = rotation.Value;
            }
            finally { BuildingAsset = wasAsset; EndBuild(); }
            return (Object)map[original];
        }

        static Transform CloneTree(Transform src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.gameObject.name) { tag = src.gameObject.tag, layer = src.gameObject.layer };
            go._activeSelf = src.gameObject._activeSelf;
            map[src.gameObject] = go;
            if (src is RectTransform srt)
            {
                var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
            }
            var t = go.transform;
            t.localPosition = src.localPosition; t.localRotation = src.localRotation; t.localScale = src.localScale;
            map[src] = t;
            foreach (var c in src.gameObject._components)
            {
                if (c is Transform || c._destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc._gameObject = go;
                go._components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src._children)
            {
                var ct = CloneTree(child, map);
                ct._parent = t; t._children.Add(ct);
            }
            foreach (var c in go._components) ComponentAdded(c);
            return t;
        }

        static readonly HashSet<Type> _engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform) };

        static IEnumerable<FieldInfo> AllFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && !_engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) yield return f;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            foreach (var f in AllFields(src.GetType(), typeof(Component)))
            {
                bool serialized = IsEngineType(f.DeclaringType) || f.IsDefined(typeof(SerializeField)) || (f.IsPublic && !f.IsNotSerialized);
                if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // A UnityEvent field gets a new, empty event in the copy, whereas Unity's
                // Instantiate carries over the event's persistent listeners.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) nl.Add(CopyValue(item, map));
                    return nl;
                // Any other reference, such as an instance of a serializable class or one held in
                // a list, is shared with the original here, whereas Unity gives the copy its own
                // instance of such serialized data.
                default: return v;
            }
        }

        // ---------- frames ----------
        static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            Objects.ToList().SelectMany(g => g._components.OfType<MonoBehaviour>().ToList());

        static bool Runs(MonoBehaviour b) => !b._destroyed && b._awoken && b.enabled && b.gameObject.activeInHierarchy;

        /// <summary>Runs one frame: Start, input events, Update, coroutines, animators, LateUpdate (DOTween), timed calls, OnPostRender, then destruction and scene loading.</summary>
        public static void Step()
        {
            // This stub's frame sends no FixedUpdate and runs no physics step, unlike Unity's
            // loop, which calls FixedUpdate at fixedDeltaTime intervals.
            Time.Advance(FrameStep);
            foreach (var b in LiveBehaviours())
                if (Runs(b) && !b._started) { b._started = true; Send(b, "Start"); }
            Input.DispatchPointer();
            foreach (var b in LiveBehaviours())
                if (Runs(b) && b._started) Send(b, "Update");
            foreach (var b in LiveBehaviours())
                foreach (var co in b._coroutines.ToList())
                    if (Runs(b) && co.Ready()) co.Step();
            foreach (var a in Objects.ToList().SelectMany(g => g._components.OfType<Animator>().ToList()))
                if (!a._destroyed && a.enabled && a.gameObject.activeInHierarchy) a.Advance(Time.deltaTime);
            foreach (var b in LiveBehaviours())
                if (Runs(b) && b._started) Send(b, "LateUpdate");
            OnLateFrame?.Invoke();
            foreach (var canvas in Objects.ToList().SelectMany(g => g._components.OfType<Canvas>().ToList())) canvas.Fit();
            var due = _later.Where(l => l.time <= Time.time).ToList();
            foreach (var l in due) { _later.Remove(l); try { l.action(); } catch (Exception e) { ReportException(e); } }
            foreach (var cam in Objects.ToList().SelectMany(g => g._components.OfType<Camera>().ToList()))
                if (cam.isActiveAndEnabled)
                {
                    RenderTexture.active = cam.targetTexture; // a camera renders into its target (the screen when it has none)
                    foreach (var b in cam.gameObject._components.OfType<MonoBehaviour>().ToList())
                        if (Runs(b)) Send(b, "OnPostRender");
                }
            foreach (var o in _pendingDestroy.ToList()) Destroy(o, true);
            _pendingDestroy.Clear();
            Input.EndFrame();
            if (_pendingLoad != null) { var l = _pendingLoad.Value; _pendingLoad = null; LoadNow(l.name, l.mode); }
        }

        internal static void RequestLoad(string name, LoadSceneMode mode) => _pendingLoad = (name, mode);

        /// <summary>Loads a scene at once: Single destroys what is not kept, then the host builds it.</summary>
        public static void LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var old = SceneManager.GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Objects.Where(g => g.transform.parent == null && !g._dontDestroy).ToList()) Destroy(go, true);
                SceneManager.FireUnloaded(old);
            }
            var scene = new Scene(name);
            if (mode == LoadSceneMode.Single) SceneManager.SetActive(scene);
            Print($"scene: {name}");
            BeginBuild();
            bool built;
            try { built = SceneBuilder != null && SceneBuilder(name); }
            finally { EndBuild(); }
            if (!built) Print($"no builder for scene {name} yet");
            SceneManager.Fire(scene, mode, old);
        }

        /// <summary>Destroys every object and forgets all state, so a test starts from nothing.</summary>
        public static void Reset()
        {
            // OnDestroy handlers may make new objects (lazy singletons): destroy until none is left.
            for (int i = 0; i < 5 && Objects.Count > 0; i++)
                foreach (var go in Objects.Where(g => g.transform.parent == null).ToList()) Destroy(go, true);
            Objects.Clear();
            _pendingAwake.Clear(); _pendingDestroy.Clear(); _later.Clear(); _pendingLoad = null; _deferDepth = 0;
            Output.Clear(); ExceptionCount = 0;
            Time.ResetClock();
            Input.Reset();
            SceneManager.ResetAll();
            Resources.ClearCache();
            OnReset?.Invoke();
        }
    }
}
