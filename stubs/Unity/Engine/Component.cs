// Stand-in for the Unity engine, written for this project: Component, Behaviour and MonoBehaviour
// (life-cycle flags, coroutines and Invoke; the frame loop itself is in Runtime/UnityHost).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedGameObject;

        public GameObject gameObject => attachedGameObject;
        public Transform transform => attachedGameObject?.trans;
        public override string name { get => attachedGameObject != null ? attachedGameObject.name : base.name; set { if (attachedGameObject != null) attachedGameObject.name = value; else base.name = value; } }
        public string tag { get => attachedGameObject.tag; set => attachedGameObject.tag = value; }
        public bool CompareTag(string tag) => attachedGameObject.CompareTag(tag);

        /// <summary>Called on the copy made by Instantiate after fields were copied (deep-copy private state here).</summary>
        internal virtual void OnCloned(Component original) { }

        public Component GetComponent(Type type) => attachedGameObject.GetComponent(type);
        public T GetComponent<T>() => attachedGameObject.GetComponent<T>();
        public Component GetComponent(string type) => attachedGameObject.GetComponent(type);
        public Component[] GetComponents(Type type) => attachedGameObject.GetComponents(type);
        public T[] GetComponents<T>() => attachedGameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => attachedGameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => attachedGameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => attachedGameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => attachedGameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => attachedGameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => attachedGameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => attachedGameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => attachedGameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => attachedGameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => attachedGameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => attachedGameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => attachedGameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => attachedGameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => attachedGameObject.BroadcastMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => attachedGameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => attachedGameObject.SendMessageUpwards(methodName, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => attachedGameObject.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; if (this is MonoBehaviour mb) Runtime.EnabledChanged(mb); }
        }
        public bool isActiveAndEnabled => enabledFlag && attachedGameObject != null && attachedGameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Runtime.FindMessageMethod(GetType(), methodName, value, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name); return Runtime.FinishedCoroutine(this); }
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Runtime.StartCoroutine(this, m.Invoke(this, args) as IEnumerator, methodName);
        }
        public void StopCoroutine(Coroutine routine) => Runtime.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(string methodName) => Runtime.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Runtime.StopCoroutines(this, c => true);

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runtime.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Runtime.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
        public bool IsInvoking() => Runtime.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Runtime.IsInvoking(this, methodName);
    }
}
