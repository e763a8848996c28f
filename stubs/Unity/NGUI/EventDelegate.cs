// Stand-in for NGUI, written for this project: EventDelegate (callback lists) and UIEventListener.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate : IInstantiateRemap
{
    public delegate void Callback();

    MonoBehaviour mTarget;
    string mMethodName;
    Callback mCallback;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    public MonoBehaviour target { get => mTarget; set { mTarget = value; mCallback = null; } }
    public string methodName { get => mMethodName; set { mMethodName = value; mCallback = null; } }
    public bool isValid => mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName));
    public bool isEnabled => mTarget == null ? mCallback != null : mTarget.enabled;

    void Set(Callback call) { mCallback = call; mTarget = call?.Target as MonoBehaviour; mMethodName = call?.Method.Name; }
    public void Set(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; mCallback = null; }

    public bool Execute()
    {
        if ((object)mTarget != null && mTarget == null) return false;   // target destroyed
        if (mCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            var m = Runtime.FindMessageMethod(mTarget.GetType(), mMethodName, null, false);
            // Only methods without parameters can be bound here. NGUI's EventDelegate can also
            // call methods that take parameters, which this stub rejects with an error log and a
            // false result.
            if (m == null || m.GetParameters().Length != 0) { Debug.LogError("EventDelegate: " + mTarget.GetType() + "." + mMethodName + "() not found"); return false; }
            mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
        }
        if (mCallback == null) return false;
        mCallback();
        return true;
    }
    public void Clear() { mTarget = null; mMethodName = null; mCallback = null; }

    object IInstantiateRemap.Remap(Func<UnityEngine.Object, UnityEngine.Object> map)
    {
        if (mTarget == null) return this;
        var t = map(mTarget) as MonoBehaviour;
        if (t == null || t == mTarget) return this;
        var copy = new EventDelegate { oneShot = oneShot, mTarget = t, mMethodName = mMethodName };
        if (mCallback != null && mCallback.Target == (object)mTarget && mCallback.GetInvocationList().Length == 1)
            copy.mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), t, mCallback.Method);
        return copy;
    }

    public override bool Equals(object obj)
    {
        if (obj is Callback cb) return mCallback != null ? mCallback.Equals(cb) : mTarget == (cb.Target as MonoBehaviour) && mMethodName == cb.Method.Name;
        if (obj is EventDelegate ed) return ReferenceEquals(this, ed) || (mCallback != null ? mCallback.Equals(ed.mCallback) : mTarget == ed.mTarget && mMethodName == ed.mMethodName);
        return false;
    }
    public override int GetHashCode() => mMethodName?.GetHashCode() ?? 0;
    public override string ToString() => (mTarget != null ? mTarget.GetType().Name + "/" : "") + (mMethodName ?? "[delegate]");

    // ---- list helpers ----
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            var del = list[i];
            if (del != null)
            {
                try { del.Execute(); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            i++;
        }
    }
    public static bool IsValid(List<EventDelegate> list) { if (list != null) foreach (var d in list) if (d != null && d.isValid) return true; return false; }
    public static EventDelegate Set(List<EventDelegate> list, Callback callback) { if (list == null) return null; list.Clear(); var d = new EventDelegate(callback); list.Add(d); return d; }
    public static void Set(List<EventDelegate> list, EventDelegate del) { if (list == null) return; list.Clear(); list.Add(del); }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (var d in list) if (d != null && d.Equals(callback)) return d;
        var ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }
    public static void Add(List<EventDelegate> list, EventDelegate ev) => Add(list, ev, ev != null && ev.oneShot);
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        foreach (var d in list) if (d != null && d.Equals(ev)) return;
        var copy = new EventDelegate { mTarget = ev.mTarget, mMethodName = ev.mMethodName, mCallback = ev.mCallback, oneShot = oneShot };
        list.Add(copy);
    }
    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++) if (list[i] != null && list[i].Equals(callback)) { list.RemoveAt(i); return true; }
        return false;
    }
    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++) if (list[i] != null && list[i].Equals(ev)) { list.RemoveAt(i); return true; }
        return false;
    }
}

/// <summary>Per-object event hooks, invoked by the messages UICamera sends (OnClick, OnPress, ...).</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);

    public object parameter;
    /// <summary>
    /// NGUI's listener also offers hooks such as onSubmit, onScroll and onKey. This stub has none
    /// of them, so those messages reach no delegate.
    /// </summary>
    public VoidDelegate onClick, onDoubleClick, onDragStart, onDragEnd, onDragOver, onDragOut;
    public BoolDelegate onHover, onPress, onSelect;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;

    void OnClick() => onClick?.Invoke(gameObject);
    void OnDoubleClick() => onDoubleClick?.Invoke(gameObject);
    void OnHover(bool isOver) => onHover?.Invoke(gameObject, isOver);
    void OnPress(bool isPressed) => onPress?.Invoke(gameObject, isPressed);
    void OnSelect(bool selected) => onSelect?.Invoke(gameObject, selected);
    void OnDragStart() => onDragStart?.Invoke(gameObject);
    void OnDrag(Vector2 delta) => onDrag?.Invoke(gameObject, delta);
    void OnDragOver() => onDragOver?.Invoke(gameObject);
    void OnDragOut() => onDragOut?.Invoke(gameObject);
    void OnDragEnd() => onDragEnd?.Invoke(gameObject);
    void OnDrop(GameObject go) => onDrop?.Invoke(gameObject, go);

    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}
