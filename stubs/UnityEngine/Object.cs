// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal bool _destroyed;
        readonly int _id = ++_nextId;
        string _name;

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public int GetInstanceID() => _id;
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) && IsNull(b)) return true;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object ob ? this == ob : (o == null && IsNull(this));
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, null);
        /// <summary>
        /// worldPositionStays is not passed on, so this overload acts like Instantiate(original,
        /// parent), unlike Unity, where true keeps the clone's world position and false keeps its
        /// local one.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, position, rotation);
        public static Object Instantiate(Object original) => Engine.Clone(original, null, null);

        public static void Destroy(Object obj) => Engine.Destroy(obj, false);
        public static void Destroy(Object obj, float delay)
        {
            if (delay <= 0) { Engine.Destroy(obj, false); return; }
            Engine.Later(Time.time + delay, () => Engine.Destroy(obj, false));
        }
        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroy = true;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
                return Engine.Objects.Where(g => g.activeInHierarchy).OfType<T>().ToArray();
            return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroy;
        internal bool _isAsset;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _isAsset = Engine.BuildingAsset;
            _components.Add(new Transform { _gameObject = this });
            if (!_isAsset) Engine.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal bool isRectUI;
        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Every object reports the active scene here, unlike Unity, where an object kept by
        /// DontDestroyOnLoad reports its own separate scene.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var before = activeInHierarchy;
            _activeSelf = value;
            var after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                // A RectTransform replaces the plain Transform, as Unity does for UI objects.
                var old = transform;
                var rt = new RectTransform { _gameObject = this };
                rt.CopyFrom(old);
                _components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => _components.FirstOrDefault(c => !c._destroyed && t.IsInstanceOfType(c));
        public Component GetComponent(string typeName) => _components.FirstOrDefault(c => !c._destroyed && c.GetType().Name == typeName);
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null && !(c is Object o && !o); }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var root = Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                return root == null ? null : root.transform.Find(parts[1])?.gameObject;
            }
            return Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public void SendMessage(string method) => Engine.SendToObject(this, method);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name ?? base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.tag == t;
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T c) => _gameObject.TryGetComponent(out c);
        public void SendMessage(string method) => Engine.SendToObject(_gameObject, method);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _onEnableSent;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            _coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string method) => StartCoroutine((IEnumerator)GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
        public void StopCoroutine(Coroutine co) { if (co != null) co.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in _coroutines.ToList()) if (c.Root == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in _coroutines.ToList()) c.Stop(); }
        public void Invoke(string method, float delay) => Engine.Later(Time.time + delay, () => { if (this) Engine.Send(this, method); });
        /// <summary>
        /// The body is empty, so calls queued by Invoke still run, unlike Unity, where CancelInvoke
        /// stops all of this behaviour's pending Invoke calls.
        /// </summary>
        public void CancelInvoke() { }
        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    /// <summary>
    /// Coroutine.Ready has no case for this type, so a coroutine yielding it resumes on the next
    /// frame, unlike Unity, which resumes it at the end of the current frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// This also falls to Ready's default case, so the coroutine resumes on the next frame rather
    /// than after the next fixed-timestep update as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float s) { _until = Time.unscaledTime + s; }
        public override bool keepWaiting => Time.unscaledTime < _until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitUntil(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => !_p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitWhile(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => _p();
    }

    /// <summary>A running coroutine: a stack of iterators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal IEnumerator Root { get; }
        object _wait;
        float _waitUntil;
        int _resumeFrame;
        public bool finished { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; Root = routine; if (routine != null) _stack.Push(routine); else finished = true; }

        internal void Stop() { finished = true; _owner._coroutines.Remove(this); }

        internal bool Ready()
        {
            if (finished || Time.frameCount < _resumeFrame) return false;
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _waitUntil;
                case Coroutine c: return c.finished;
                case IEnumerator e when !(e is CustomYieldInstruction): return true;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return true;
            }
        }

        internal void Step()
        {
            while (!finished && _stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.ReportException(e); Stop(); return; }
                if (!moved) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { _stack.Push(nested); continue; }
                _wait = y;
                _resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) _waitUntil = Time.time + w.seconds;
                return;
            }
            if (!finished) Stop();
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attributes drop their arguments and derive straight from Attribute, unlike Unity,
    /// where they are PropertyAttribute subclasses that keep their values in public fields such as
    /// header, tooltip, min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float h = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int a = 3, int b = 3) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string m) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t2) { m_Type0 = t; m_Type1 = t2; }
    }
}
