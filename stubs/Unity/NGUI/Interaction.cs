// Stand-in for NGUI, written for this project: buttons, toggles and UICamera. UICamera.Click / UICamera.DragAndDrop
// are stand-in-only helpers that deliver the messages a player's touch would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }
    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 1f, 0.69f, 1f);
    public Color pressed = new Color(0.72f, 0.64f, 0.46f, 1f);
    public Color disabledColor = Color.grey;
    /// <summary>
    /// Never read in this stub, while NGUI's UIButtonColor uses duration as the length of its
    /// colour tween.
    /// </summary>
    public float duration = 0.2f;
    protected Color mDefaultColor = Color.white;
    protected State mState = State.Normal;
    protected bool mInitDone;
    protected UIWidget mWidget;

    public State state { get => mState; set => SetState(value, false); }
    public Color defaultColor { get { if (!mInitDone) OnInit(); return mDefaultColor; } set { if (!mInitDone) OnInit(); mDefaultColor = value; } }
    public virtual bool isEnabled { get => enabled; set => enabled = value; }

    protected virtual void Awake() { if (!mInitDone) OnInit(); }
    protected virtual void OnEnable() { if (mInitDone) SetState(isEnabled ? State.Normal : State.Disabled, true); }
    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        mWidget = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
        mDefaultColor = mWidget != null ? mWidget.color : Color.white;
    }
    protected virtual void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false); }
    protected virtual void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false); }
    public virtual void SetState(State state, bool instant)
    {
        if (!mInitDone) OnInit();
        if (mState != state) { mState = state; UpdateColor(instant); }
    }
    /// <summary>Applies the colour of the current state to the target widget (always at once in the stand-in).</summary>
    public void UpdateColor(bool immediate)
    {
        if (!mInitDone) OnInit();
        var c = mState switch { State.Hover => hover, State.Pressed => pressed, State.Disabled => disabledColor, _ => mDefaultColor };
        var w = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
        if (w != null) w.color = c;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Enabled component and, when it has a collider, an enabled collider.</summary>
    public override bool isEnabled
    {
        // With no Collider and no Collider2D this getter gives true, while NGUI's UIButton reports
        // false, so a button without a collider stays clickable here.
        get
        {
            if (!enabled) return false;
            var col = GetComponent<Collider>();
            if (col != null) return col.enabled;
            var c2 = GetComponent<Collider2D>();
            return c2 == null || c2.enabled;
        }
        set
        {
            var col = GetComponent<Collider>();
            var c2 = GetComponent<Collider2D>();
            if (col != null) col.enabled = value;
            else if (c2 != null) c2.enabled = value;
            else enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }
    protected virtual void OnClick()
    {
        // NGUI's UIButton also skips the click when UICamera.currentTouchID is -2 or -3 (right or
        // middle mouse button), but this stub never checks the touch ID.
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;
    Vector3 mScale; bool mStarted;
    void Start() { if (!mStarted) { mStarted = true; if (tweenTarget == null) tweenTarget = transform; mScale = tweenTarget.localScale; } }
    void OnDisable() { if (mStarted && tweenTarget != null) tweenTarget.localScale = mScale; }
    /// <summary>
    /// Scale is set at once and duration is unused, where NGUI tweens it; on release this goes
    /// straight to the rest scale, while NGUI goes back to the hover scale if the object is still
    /// highlighted.
    /// </summary>
    void OnPress(bool isPressed) { if (enabled) { Start(); tweenTarget.localScale = isPressed ? Vector3.Scale(mScale, pressed) : mScale; } }
    void OnHover(bool isOver) { if (enabled) { Start(); tweenTarget.localScale = isOver ? Vector3.Scale(mScale, hover) : mScale; } }
}

public class UIToggle : UIWidgetContainer
{
    public static readonly List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;
    public int group;
    public UIWidget activeSprite;
    public bool startsActive, optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive, mStarted;

    public bool value
    {
        get => mStarted ? mIsActive : startsActive;
        set { if (!mStarted) startsActive = value; else if (group == 0 || value || optionCanBeNone || !mIsActive) Set(value); }
    }
    public static UIToggle GetActiveToggle(int group) => list.FirstOrDefault(t => t != null && t.group == group && t.mIsActive);

    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive, false);
    }
    void OnClick() { if (enabled) value = !value; }
    public void Set(bool state) => Set(state, true);
    void Set(bool state, bool notify)
    {
        if (!mStarted) { startsActive = state; return; }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (var t in list.ToArray()) if (t != this && t != null && t.group == group) t.Set(false);
        mIsActive = state;
        // Alpha is set at once here, while NGUI's UIToggle fades the active sprite with a tween
        // unless it is told to be instant.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (notify)
        {
            var prev = current; current = this;
            try { EventDelegate.Execute(onChange); } finally { current = prev; }
        }
    }
}

public class UICamera : MonoBehaviour
{
    public enum ClickNotification { None, Always, BasedOnDelta }
    public class MouseOrTouch
    {
        public Vector2 pos, delta, totalDelta;
        public GameObject last, current, pressed, dragged;
        public float pressTime, clickTime;
        public ClickNotification clickNotification = ClickNotification.Always;
        public bool touchBegan = true, pressStarted, dragStarted;
    }

    public static readonly List<UICamera> list = new List<UICamera>();
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -100;
    public static readonly List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static bool isDragging;
    public static Camera mainCamera => list.Count > 0 ? list[0].cachedCamera : Camera.main;

    public LayerMask eventReceiverMask = -1;
    public Camera cachedCamera => GetComponent<Camera>();

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() => list.Remove(this);

    /// <summary>Sends funcName (with obj) to go's scripts, as NGUI's event system does; inactive objects get nothing.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Stand-in only: a player's tap on go (OnPress true/false, then OnClick, with currentTouch set meanwhile).
    /// UIButton.onClick, UIEventListener.onClick, UIToggle and any OnClick() on go react to it. Nothing happens when go
    /// is inactive, has colliders that are all disabled, or (without colliders) has a disabled UIButton.</summary>
    public static void Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) { Debug.LogWarning("UICamera.Click: " + (go == null ? "null" : go.name) + " is not active"); return; }
        if (!Clickable(go)) return;
        var touch = BeginTouch(go);
        hoveredObject = go;
        // Unlike a real NGUI tap, this sends no OnHover or OnSelect messages, so UIButtonColor and
        // UIButtonScale never show their hover state from this helper.
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        touch.clickTime = Time.unscaledTime;
        Notify(go, "OnClick", null);
        EndTouch(touch);
    }
    /// <summary>Stand-in only: presses item, drags it by delta over target, releases it there (OnDragStart, OnDrag,
    /// OnDragOver, OnDragEnd, OnDrop on target, OnPress false); after OnDragStart they go to the dragged object (a clone
    /// when the item clones on drag).</summary>
    public static void DragAndDrop(GameObject item, GameObject target, Vector2 delta)
    {
        if (item == null || !item.activeInHierarchy || !Clickable(item)) return;
        var touch = BeginTouch(item);
        hoveredObject = item;
        Notify(item, "OnPress", true);
        touch.dragged = item; touch.dragStarted = true; isDragging = true;
        Notify(item, "OnDragStart", null);
        touch.delta = delta; touch.totalDelta = delta;
        hoveredObject = target; touch.current = target;
        Notify(touch.dragged, "OnDrag", delta);
        if (target != null) Notify(target, "OnDragOver", touch.dragged);
        Notify(touch.dragged, "OnDragEnd", null);
        isDragging = false;
        if (target != null) Notify(target, "OnDrop", touch.dragged);
        Notify(touch.dragged, "OnPress", false);
        EndTouch(touch);
    }
    /// <summary>A touch reaches an object with an enabled collider; one without any collider counts as reachable
    /// unless its UIButton is disabled.</summary>
    static bool Clickable(GameObject go)
    {
        var cols = go.GetComponents<Collider>(); var cols2 = go.GetComponents<Collider2D>();
        if (cols.Length + cols2.Length > 0) return cols.Any(c => c.enabled) || cols2.Any(c => c.enabled);
        var b = go.GetComponent<UIButton>();
        return b == null || b.isEnabled;
    }
    static MouseOrTouch BeginTouch(GameObject go)
    {
        var touch = new MouseOrTouch { current = go, pressed = go, last = go, pressTime = Time.unscaledTime, pressStarted = true };
        currentTouch = touch; currentTouchID = -1;
        activeTouches.Add(touch);
        return touch;
    }
    static void EndTouch(MouseOrTouch touch)
    {
        activeTouches.Remove(touch);
        currentTouch = null; currentTouchID = -100;
    }
    public static void ResetState() { currentTouch = null; currentTouchID = -100; activeTouches.Clear(); hoveredObject = null; selectedObject = null; isDragging = false; }
}
