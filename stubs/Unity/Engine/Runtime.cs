// Stand-in for the Unity engine, written for this project: the internal bookkeeping behind the life cycle
// (object registry, Awake/OnEnable/OnDisable/OnDestroy, Instantiate, messages, coroutines, Invoke, destroy queue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal interface IInstantiateRemap { object Remap(Func<Object, Object> map); }

    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static int creatingAssets, deferDepth, tick;
        static readonly List<GameObject> deferred = new List<GameObject>();

        internal sealed class InvokeEntry { public MonoBehaviour target; public string method; public float time, rate; public bool cancelled; }

        internal static void Clear()
        {
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroy.Clear(); deferred.Clear(); agents.Clear(); animators.Clear(); creatingAssets = 0; deferDepth = 0; tick = 0;
        }

        internal static void Register(GameObject go)
        {
            if (go.isAsset) return;
            objects.Add(go);
            if (deferDepth > 0) deferred.Add(go);
        }
        internal static IEnumerable<GameObject> LiveObjects() { for (int i = 0; i < objects.Count; i++) if (!objects[i].destroyed) yield return objects[i]; }
        internal static int RootIndex(Transform t) { int i = 0; foreach (var g in LiveObjects()) { if (g.trans == t) return i; if (g.trans.parentTransform == null) i++; } return 0; }
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var g in LiveObjects().ToArray())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        // ---- reflection ----
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>Life-cycle method with no parameter (or, for OnApplicationPause/Focus, one bool), searched up the class chain.</summary>
        internal static MethodInfo FindCallback(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var ms = t.GetMethods(Flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                    m = ms.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 1);
                }
                methodCache[(type, name)] = m;
                return m;
            }
        }
        internal static MethodInfo FindMessageMethod(Type type, string name, object value, bool hasValue)
        {
            MethodInfo zero = null, one = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) zero ??= m;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || !hasValue : ps[0].ParameterType.IsInstanceOfType(value))) one ??= m;
                }
            return hasValue ? one ?? zero : zero ?? one;
        }
        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindCallback(mb.GetType(), name);
            if (m == null) return null;
            return Invoke(mb, m, m.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null });
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return null;
        }

        // ---- components and life cycle ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null || type == null) return null;
            if (type == typeof(Transform)) return go.trans;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                var existing = go.GetComponent(type);
                if (existing != null) return existing;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && req != type && go.GetComponent(req) == null && !req.IsAbstract) AddComponent(go, req);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (c is MonoBehaviour mb && !go.isAsset)
            {
                if (deferDepth > 0) { if (!deferred.Contains(go)) deferred.Add(go); }
                else if (go.activeInHierarchy) Activate(mb);
            }
            return c;
        }
        static void Attach(GameObject go, Component c)
        {
            c.attachedGameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb && !go.isAsset) behaviours.Add(mb);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            var go = mb.attachedGameObject;
            if (mb.destroyed || go == null || go.isAsset) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !go.activeInHierarchy) return;
            }
            if (mb.enabledFlag && !mb.enableCalled)
            {
                mb.enableCalled = true;
                if (!mb.started) pendingStart.Add(mb);
                Call(mb, "OnEnable");
            }
        }
        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Call(mb, "OnDisable");
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            var go = mb.attachedGameObject;
            if (go == null || go.isAsset || mb.destroyed || deferDepth > 0 || !go.activeInHierarchy) return;
            if (mb.enabledFlag) Activate(mb); else Deactivate(mb);
        }
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset || go.destroyed || deferDepth > 0) return;
            if (nowActive) ActivateTree(go); else DeactivateTree(go);
        }
        static void ActivateTree(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                if (go.activeInHierarchy) Activate(mb);
            foreach (var child in go.trans.children.ToArray())
                if (child.attachedGameObject.activeSelfFlag && go.activeInHierarchy) ActivateTree(child.attachedGameObject);
        }
        static void DeactivateTree(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                Deactivate(mb);
                StopCoroutines(mb, c => true);
            }
            foreach (var child in go.trans.children.ToArray())
                if (child.attachedGameObject.activeSelfFlag) DeactivateTree(child.attachedGameObject);
        }

        /// <summary>Delay Awake/OnEnable of everything created until the matching EndDefer (scene building, Instantiate).</summary>
        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToArray();
            deferred.Clear();
            foreach (var go in list)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                        if (go.activeInHierarchy) Activate(mb);
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }
        internal static void ProcessDestroys(bool all)
        {
            if (pendingDestroy.Count == 0) return;
            var due = new List<Object>();
            var keep = new List<KeyValuePair<Object, float>>();
            foreach (var p in pendingDestroy) if (all || p.Value <= Time.time + 1e-5f) due.Add(p.Key); else keep.Add(p);
            pendingDestroy.Clear();
            pendingDestroy.AddRange(keep);
            foreach (var o in due) DestroyNow(o);
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) { DestroyTree(go, true); return; }
            if (obj is Transform tr) { Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead."); return; }
            if (obj is Component c) { DestroyComponent(c); c.attachedGameObject?.components.Remove(c); return; }
            obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }
        static void DestroyTree(GameObject go, bool detach)
        {
            if (go.destroyed) return;
            if (detach && go.activeInHierarchy && !go.isAsset) DeactivateTree(go);
            foreach (var child in go.trans.children.ToArray()) DestroyTree(child.attachedGameObject, false);
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            if (detach) go.trans.parentTransform?.children.Remove(go.trans);
        }
        internal static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.cancelled || i.target.destroyed);
            agents.RemoveAll(a => a.destroyed || a.attachedGameObject == null || a.attachedGameObject.destroyed);
            animators.RemoveAll(a => a.destroyed || a.attachedGameObject == null || a.attachedGameObject.destroyed);
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return original.CloneAsset();
            var srcGo = original as GameObject ?? ((Component)original).attachedGameObject;
            var map = new Dictionary<Object, Object>();
            BeginDefer();
            try
            {
                var clone = CloneTree(srcGo, map);
                clone.name = srcGo.name + "(Clone)";
                foreach (var kv in map.ToArray()) if (kv.Value is Component cc && !(cc is Transform)) FixFields((Component)kv.Key, cc, map);
                var t = clone.trans;
                if (parent != null)
                {
                    if (pos.HasValue || worldStays) { t.SetParent(parent, true); if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; } }
                    else t.SetParent(parent, false);
                }
                else if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                return map[original];
            }
            finally { EndDefer(); }
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name);
            dst.activeSelfFlag = src.activeSelfFlag; dst.tag = src.tag; dst.layer = src.layer;
            map[src] = dst; map[src.trans] = dst.trans;
            dst.trans.localPosition = src.trans.localPosition; dst.trans.localRotation = src.trans.localRotation; dst.trans.localScale = src.trans.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)c.RawClone();
                cc.NewIdentity();
                if (cc is MonoBehaviour mb) { mb.awoken = mb.started = mb.enableCalled = false; }
                Attach(dst, cc);
                map[c] = cc;
            }
            foreach (var child in src.trans.children)
            {
                var cg = CloneTree(child.attachedGameObject, map);
                cg.trans.parentTransform = dst.trans;
                dst.trans.children.Add(cg.trans);
            }
            return dst;
        }
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                l.AddRange(t.GetFields(Flags).Where(f => !f.IsInitOnly || !f.FieldType.IsValueType));
            return fieldCache[type] = l.ToArray();
        }
        /// <summary>Re-point references into the copied hierarchy, give the copy its own lists/arrays/dictionaries.</summary>
        static void FixFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            Func<Object, Object> remap = o => o != null && map.TryGetValue(o, out var r) ? r : o;
            object Fix(object v)
            {
                switch (v)
                {
                    case null: return null;
                    case Object o: return remap(o);
                    case IInstantiateRemap r: return r.Remap(remap);
                    case Array a when !a.GetType().GetElementType().IsValueType:
                        var na = (Array)a.Clone();
                        for (int i = 0; i < na.Length; i++) na.SetValue(Fix(na.GetValue(i)), i);
                        return na;
                    case Array a2: return a2.Clone();
                    // A single-target delegate bound to the source component is rebound to the
                    // clone; Unity does not serialize plain delegate fields.
                    case Delegate d when d.Target == src && d.GetInvocationList().Length == 1 && !d.Method.IsStatic:
                        return Delegate.CreateDelegate(d.GetType(), dst, d.Method, false) ?? d;
                }
                var vt = v.GetType();
                if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var nl = (IList)Activator.CreateInstance(vt);
                    foreach (var e in (IList)v) nl.Add(Fix(e));
                    return nl;
                }
                // The copy gets a new dictionary holding the same entries, with no remapping;
                // Unity does not serialize dictionaries, so its clone keeps only what the field
                // initializer builds.
                if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                    return Activator.CreateInstance(vt, v);
                return v;
            }
            // Every instance field below Component, public or private, has its object references
            // remapped and its lists, arrays and dictionaries copied; Unity's Instantiate carries
            // over and remaps only serialized fields.
            foreach (var f in FieldsOf(dst.GetType()))
            {
                if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
                var v = f.GetValue(dst);
                var nv = Fix(v);
                if (!ReferenceEquals(nv, v)) f.SetValue(dst, nv);
            }
            dst.OnCloned(src);
        }

        // ---- messages ----
        internal static bool SendMessage(GameObject go, string method, object value, bool hasValue)
        {
            bool any = false;
            if (go == null || go.destroyed) return false;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.destroyed) continue;
                var m = FindMessageMethod(mb.GetType(), method, value, hasValue);
                if (m == null) continue;
                any = true;
                Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value ?? (m.GetParameters()[0].ParameterType.IsValueType ? Activator.CreateInstance(m.GetParameters()[0].ParameterType) : null) });
            }
            return any;
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) =>
            invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + Math.Max(0f, time), rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (var i in invokes) if (i.target == (object)mb && (method == null || i.method == method)) i.cancelled = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            invokes.Any(i => !i.cancelled && i.target == (object)mb && (method == null || i.method == method));
        internal static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.cancelled || i.target.destroyed) { i.cancelled = true; continue; }
                if (Time.time + 1e-5f < i.time) continue;
                if (i.rate > 0f) i.time += i.rate; else i.cancelled = true;
                var m = FindMessageMethod(i.target.GetType(), i.method, null, false);
                if (m == null || m.GetParameters().Length != 0) { Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called."); continue; }
                Invoke(i.target, m, null);
            }
        }

        // ---- coroutines ----
        internal static Coroutine FinishedCoroutine(MonoBehaviour mb) => new Coroutine { owner = mb, done = true };
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) { return FinishedCoroutine(mb); }
            if (mb.attachedGameObject == null || mb.attachedGameObject.isAsset || !mb.attachedGameObject.activeInHierarchy || mb.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return FinishedCoroutine(mb);
            }
            var c = new Coroutine { owner = mb, root = routine, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (!c.done && c.owner == (object)mb && which(c)) { c.done = true; c.stack.Clear(); }
        }
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.owner); c.done = true; c.stack.Clear(); return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) { c.done = true; return; } continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y; c.yieldTick = tick;
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                return;
            }
        }
        internal enum Phase { Update, EndOfFrame, Fixed }
        internal static void RunCoroutines(Phase phase, int phaseTick)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.attachedGameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.yieldTick >= phaseTick) continue;
                bool ready;
                switch (c.wait)
                {
                    case WaitForEndOfFrame _: ready = phase == Phase.EndOfFrame; break;
                    case WaitForFixedUpdate _: ready = phase == Phase.Fixed; break;
                    default:
                        if (phase != Phase.Update) continue;
                        try
                        {
                            ready = c.wait switch
                            {
                                WaitForSeconds _ => Time.time + 1e-5f >= c.resumeAt,
                                CustomYieldInstruction cy => !cy.keepWaiting,
                                Coroutine co => co.done,
                                AsyncOperation op => op.isDone,
                                _ => true,
                            };
                        }
                        catch (Exception e) { Debug.LogException(e, c.owner); ready = true; }
                        break;
                }
                if (ready) Step(c);
            }
        }
    }
}
