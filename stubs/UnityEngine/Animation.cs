// Stand-in for Unity's Animator. A controller is engine data that the host gives each animator: states with
// clip lengths, the state it moves on to when a clip ends, and transitions on triggers and bools.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
        public AnimationClip() { }
        public AnimationClip(string name, float length, bool loop = false) { this.name = name; this.length = length; isLooping = loop; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal class StateData { public string name; public AnimationClip clip; public string next; }
        internal class Transition { public string from, to, parameter; public bool value = true; }
        internal readonly List<StateData> states = new List<StateData>();
        internal readonly List<Transition> transitions = new List<Transition>();

        public AnimationClip[] animationClips => states.Select(s => s.clip).Distinct().ToArray();

        /// <summary>Adds a state whose clip lasts length seconds; when it ends, it loops or moves on to next.</summary>
        public RuntimeAnimatorController State(string name, float length = 1f, bool loop = false, string next = null, string clip = null)
        {
            states.Add(new StateData { name = name, clip = new AnimationClip(clip ?? name, length, loop), next = next });
            return this;
        }
        /// <summary>A transition to a state when a trigger is set (or a bool takes the given value); from null means from any state.</summary>
        public RuntimeAnimatorController On(string parameter, string to, string from = null, bool value = true)
        {
            transitions.Add(new Transition { parameter = parameter, to = to, from = from, value = value });
            return this;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool loop { get; internal set; }
        public bool IsName(string name) => _name == name || (_name != null && _name.EndsWith("." + name));
        public int shortNameHash => Animator.StringToHash(_name ?? "");
        public int fullPathHash => shortNameHash;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        RuntimeAnimatorController.StateData _state;
        float _time;
        readonly HashSet<string> _triggers = new HashSet<string>();
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        /// <summary>
        /// string.GetHashCode is randomized per process on .NET Core, so these hashes can change
        /// between runs, unlike Unity's StringToHash, which is stable.
        /// </summary>
        public static int StringToHash(string s) => s.GetHashCode();

        RuntimeAnimatorController.StateData Current => _state ??= runtimeAnimatorController?.states.FirstOrDefault();
        RuntimeAnimatorController.StateData Find(string name) => runtimeAnimatorController?.states.FirstOrDefault(s => s.name == name || name.EndsWith("." + s.name));

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            var s = Find(stateName);
            if (s == null) { Debug.LogWarning($"Animator.Play: state {stateName} not found on {name}"); return; }
            _state = s;
            _time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * s.clip.length;
        }

        /// <summary>
        /// Transitions are checked at once, so the state can change within this call, whereas
        /// Unity's Animator only acts on the trigger at its next update.
        /// </summary>
        public void SetTrigger(string name) { _triggers.Add(name); Evaluate(); }
        public void ResetTrigger(string name) => _triggers.Remove(name);
        public void SetBool(string name, bool value) { _params[name] = value; Evaluate(); }
        public bool GetBool(string name) => _params.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => _params[name] = value;
        public float GetFloat(string name) => _params.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetInteger(string name, int value) => _params[name] = value;
        public int GetInteger(string name) => _params.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void Rebind() { _state = null; _time = 0; _triggers.Clear(); _params.Clear(); }
        public void Update(float dt) => Advance(dt);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var s = Current;
            if (s == null) return new AnimatorStateInfo();
            var len = s.clip.length <= 0 ? 1 : s.clip.length;
            return new AnimatorStateInfo { _name = s.name, normalizedTime = _time / len, length = s.clip.length, loop = s.clip.isLooping };
        }
        public string CurrentStateName => Current?.name;

        void Evaluate()
        {
            var c = runtimeAnimatorController;
            if (c == null || !isActiveAndEnabled) return;
            foreach (var t in c.transitions)
            {
                if (t.from != null && Current?.name != t.from) continue;
                bool fire = _triggers.Contains(t.parameter) || (_params.TryGetValue(t.parameter, out var v) && v is bool b && b == t.value);
                if (!fire || (Current?.name == t.to && !_triggers.Contains(t.parameter))) continue;
                _triggers.Remove(t.parameter);
                _state = Find(t.to); _time = 0;
                return;
            }
        }

        internal void Advance(float dt)
        {
            Evaluate();
            var s = Current;
            if (s == null) return;
            _time += dt * speed;
            if (_time >= s.clip.length && !s.clip.isLooping && s.next != null) { _state = Find(s.next); _time = 0; }
        }
    }
}
