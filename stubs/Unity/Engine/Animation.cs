// Stand-in for the Unity engine, written for this project: Animator keeps its parameters and current state
// (nothing is animated) and runs the states and transitions declared for it, as its controller asset would, once a
// frame after Update; AnimationCurve evaluates linearly between keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike in Unity, the values are kept but never mean anything.
    /// </summary>
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int hash; internal float time, len; internal bool looping;
        /// <summary>
        /// All three hashes here are the hash of the bare state name. In Unity, fullPathHash hashes
        /// the layer-qualified path instead.
        /// </summary>
        public int fullPathHash => hash;
        public int shortNameHash => hash;
        public int nameHash => hash;
        public float normalizedTime => time;
        public float length => len;
        /// <summary>
        /// This is always 1 here, unlike Unity, which reports the state's speed.
        /// </summary>
        public float speed => 1f;
        /// <summary>
        /// The animator never sets looping, so this is always false in this stub.
        /// </summary>
        public bool loop => looping;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        Dictionary<int, AnimatorControllerParameter> declared = new Dictionary<int, AnimatorControllerParameter>();
        Dictionary<int, object> values = new Dictionary<int, object>();
        int stateHash; float stateStart;
        List<State> states = new List<State>();
        List<Transition> transitions = new List<Transition>();

        class State { public int hash; public string onEnter, onExit; }
        class Transition { public int from, to; public string[] conditions; }

        /// <summary>Stand-in state length in seconds (normalizedTime = elapsed * speed / this).</summary>
        public float stateLength = 1f;
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Assigning a controller declares nothing in this stub. States, transitions and parameters
        /// come only from AddState, AddTransition and AddParameter.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            int h = Hash.Of(name);
            lock (names) names[h] = name;
            return h;
        }
        internal override void OnCloned(Component original)
        {
            declared = new Dictionary<int, AnimatorControllerParameter>(declared);
            values = new Dictionary<int, object>(values);
            if (states.Count > 0) Runtime.animators.Add(this);
        }

        /// <summary>Stand-in only: declares a state as the controller asset would (the first one is the default
        /// state). On entering and on leaving it, the named methods run on the animator's object (SendMessage), as the
        /// asset's state events would.</summary>
        public void AddState(string name, string onEnter = null, string onExit = null)
        {
            if (states.Count == 0) Runtime.animators.Add(this);
            states.Add(new State { hash = StringToHash(name), onEnter = onEnter, onExit = onExit });
        }
        /// <summary>Stand-in only: a transition of the controller asset, from a state (null: from any state) to
        /// another, taken when all conditions hold (a trigger or bool parameter set, "!name" a bool unset; the
        /// triggers are used up) or, with no condition, once the state has played its length. The first declared that
        /// holds is taken.</summary>
        public void AddTransition(string from, string to, params string[] conditions)
        {
            transitions.Add(new Transition { from = from == null ? 0 : StringToHash(from), to = StringToHash(to), conditions = conditions });
        }

        /// <summary>The frame's step of the declared state machine: enters the default state, then takes the first
        /// transition whose conditions hold.</summary>
        internal void Step()
        {
            if (!isActiveAndEnabled) return;
            State current = states.Find(st => st.hash == stateHash);
            if (current == null && stateHash == 0) { Enter(null, states[0]); return; }
            foreach (Transition t in transitions)
            {
                if (t.from != 0 && t.from != stateHash || !Holds(t)) continue;
                foreach (string c in t.conditions)
                    if (declared.TryGetValue(StringToHash(c), out var p) && p.type == AnimatorControllerParameterType.Trigger) values[p.nameHash] = false;
                Enter(current, states.Find(st => st.hash == t.to));
                return;
            }
        }
        bool Holds(Transition t)
        {
            if (t.conditions.Length == 0) return GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
            return t.conditions.All(c => c.StartsWith("!") ? !GetBool(c.Substring(1)) : GetBool(c));
        }
        void Enter(State from, State to)
        {
            if (from?.onExit != null) gameObject.SendMessage(from.onExit, SendMessageOptions.DontRequireReceiver);
            Play(to.hash);
            if (to.onEnter != null) gameObject.SendMessage(to.onEnter, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Stand-in only: declares a parameter as the controller asset would.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            declared[StringToHash(name)] = new AnimatorControllerParameter { name = name, type = type };
        }
        public AnimatorControllerParameter[] parameters => declared.Values.ToArray();

        void Set(int hash, object value, AnimatorControllerParameterType type)
        {
            // Setting a parameter that was never declared creates it here, so it shows up in
            // parameters. Unity instead logs a warning and sets nothing.
            if (!declared.ContainsKey(hash))
            {
                string n; lock (names) names.TryGetValue(hash, out n);
                declared[hash] = new AnimatorControllerParameter { name = n ?? hash.ToString(), type = type };
            }
            values[hash] = value;
        }
        T Get<T>(int hash) => values.TryGetValue(hash, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => Set(StringToHash(name), value, AnimatorControllerParameterType.Bool);
        public void SetBool(int id, bool value) => Set(id, value, AnimatorControllerParameterType.Bool);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(StringToHash(name), value, AnimatorControllerParameterType.Float);
        public void SetFloat(int id, float value) => Set(id, value, AnimatorControllerParameterType.Float);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => Set(StringToHash(name), value, AnimatorControllerParameterType.Int);
        public void SetInteger(int id, int value) => Set(id, value, AnimatorControllerParameterType.Int);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetTrigger(string name) => Set(StringToHash(name), true, AnimatorControllerParameterType.Trigger);
        public void SetTrigger(int id) => Set(id, true, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(string name) => Set(StringToHash(name), false, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(int id) => Set(id, false, AnimatorControllerParameterType.Trigger);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// The layer is ignored because this stub has a single layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            stateHash = stateNameHash;
            stateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0 : normalizedTime) * stateLength;
        }
        /// <summary>
        /// CrossFade ignores duration and jumps straight to the state, and IsInTransition is always
        /// false. Unity blends over the duration.
        /// </summary>
        public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateHashName, float duration, int layer = -1, float normalizedTime = 0f) => Play(stateHashName, layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { hash = stateHash, len = stateLength, time = stateLength > 0 ? (Time.time - stateStart) * speed / stateLength : 0f };
        public bool IsInTransition(int layerIndex) => false;
        public void Rebind() { values.Clear(); stateHash = 0; stateStart = Time.time; }
    }

    /// <summary>State machine script asset; the stand-in animator never calls these (its declared states name the
    /// methods to run instead).</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => list.ToArray(); set { list = (value ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToList(); } }
        public int length => list.Count;
        public Keyframe this[int index] => list[index];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        /// <summary>
        /// A key at a time already present is inserted after the existing one here. Unity adds
        /// nothing and returns -1.
        /// </summary>
        public int AddKey(Keyframe key)
        {
            int i = list.FindIndex(k => k.time > key.time);
            if (i < 0) i = list.Count;
            list.Insert(i, key);
            return i;
        }
        /// <summary>
        /// This interpolates linearly and ignores the tangents, which Unity's curve uses.
        /// </summary>
        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            if (time <= list[0].time) return list[0].value;
            for (int i = 1; i < list.Count; i++)
                if (time <= list[i].time)
                {
                    var a = list[i - 1]; var b = list[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            return list[list.Count - 1].value;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
