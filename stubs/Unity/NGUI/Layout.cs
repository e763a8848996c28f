// Stand-in for NGUI, written for this project: grids, tables, scroll views, centering, springs and drag & drop.
// Layout is computed at once (no animation); positions are local to the container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical, CellSnap }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f, cellHeight = 200f;
    /// <summary>
    /// animateSmoothly and keepWithinPanel are never read, so positions are set at once and not
    /// kept inside the panel, unlike NGUI's UIGrid.
    /// </summary>
    public bool animateSmoothly, hideInactive, keepWithinPanel;
    public OnReposition onReposition;
    public Comparison<Transform> onCustomSort;
    protected bool mReposition;

    /// <summary>Setting it to true repositions in this object's next Update.</summary>
    public bool repositionNow { get => mReposition; set { if (value) { mReposition = true; enabled = true; } } }

    protected virtual void Start() { Reposition(); enabled = false; }
    protected virtual void Update() { if (mReposition) Reposition(); enabled = false; }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        switch (sorting)
        {
            // Uses an ordinal comparison, where NGUI sorts names with the culture-sensitive
            // string.Compare, so names with mixed case or accents can come out in a different
            // order.
            case Sorting.Alphabetic: list.Sort((a, b) => string.CompareOrdinal(a.name, b.name)); break;
            case Sorting.Horizontal: list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
            case Sorting.Vertical: list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
            case Sorting.Custom: if (onCustomSort != null) list.Sort(onCustomSort); break;
        }
        return list;
    }

    public virtual void Reposition()
    {
        mReposition = false;
        var list = GetChildList();
        int x = 0, y = 0;
        var positions = new List<Vector3>();
        foreach (var t in list)
        {
            float z = t.localPosition.z;
            // CellSnap is laid out like Horizontal and there is no pivot offset: the first cell
            // sits at the local origin and rows grow downward, so with maxPerLine 3 the fourth
            // child lands at (0, -cellHeight).
            positions.Add(arrangement == Arrangement.Vertical ? new Vector3(cellWidth * y, -cellHeight * x, z) : new Vector3(cellWidth * x, -cellHeight * y, z));
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
        for (int i = 0; i < list.Count; i++) list[i].localPosition = positions[i];
        onReposition?.Invoke();
    }
}

public class UITable : UIWidgetContainer
{
    public enum Direction { Down, Up }
    public enum Sorting { None, Alphabetic, Custom }
    public int columns;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public UIGrid.OnReposition onReposition;
    public Comparison<Transform> onCustomSort;
    protected bool mReposition;

    public bool repositionNow { get => mReposition; set { if (value) { mReposition = true; enabled = true; } } }
    protected virtual void Start() { Reposition(); enabled = false; }
    protected virtual void LateUpdate() { if (mReposition) Reposition(); enabled = false; }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }
    /// <summary>Rows of `columns` children (0 = a single row); cells are as big as the largest widget bounds in their
    /// column/row plus padding on each side.</summary>
    public virtual void Reposition()
    {
        mReposition = false;
        var list = GetChildList();
        var bounds = list.Select(t => NGUIMath.CalculateRelativeWidgetBounds(t, !hideInactive)).ToList();
        int cols = columns > 0 ? columns : Math.Max(1, list.Count);
        var colW = new float[cols];
        var rowH = new float[list.Count / cols + 1];
        for (int i = 0; i < list.Count; i++)
        {
            colW[i % cols] = Math.Max(colW[i % cols], bounds[i].size.x + padding.x * 2f);
            rowH[i / cols] = Math.Max(rowH[i / cols], bounds[i].size.y + padding.y * 2f);
        }
        float x = 0f, y = 0f;
        for (int i = 0; i < list.Count; i++)
        {
            int c = i % cols;
            if (c == 0) { x = 0f; if (i > 0) y += rowH[i / cols - 1]; }
            var b = bounds[i];
            float py = direction == Direction.Down ? -y - padding.y - b.max.y : y + padding.y - b.min.y;
            list[i].localPosition = new Vector3(x + padding.x - b.min.x, py, list[i].localPosition.z);
            x += colW[c];
        }
        onReposition?.Invoke();
    }
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    /// <summary>
    /// dragEffect, momentumAmount, restrictWithinPanel and disableDragIfFits are never read, so
    /// this stub has no momentum or spring-back, unlike NGUI's scroll view.
    /// </summary>
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true, disableDragIfFits;
    public float momentumAmount = 35f;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public OnDragNotification onDragStarted, onDragFinished, onMomentumMove, onStoppedMoving;
    public Vector3 currentMomentum;
    UIPanel mPanel;

    public UIPanel panel => mPanel != null ? mPanel : (mPanel = GetComponent<UIPanel>());
    public bool isDragging { get; private set; }
    public Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    public bool canMoveHorizontally => movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f);
    public bool canMoveVertically => movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f);

    /// <summary>Moves the content by relative (local units) while the clip window stays where it is.</summary>
    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var p = panel;
        if (p != null) { var co = p.clipOffset; co.x -= relative.x; co.y -= relative.y; p.clipOffset = co; }
    }
    public void MoveAbsolute(Vector3 absolute) => MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));

    /// <summary>Scrolls so the clip window sits at fraction (x: 0 left..1 right, y: 0 top..1 bottom) of the content.</summary>
    public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        var p = panel;
        if (p == null) return;
        var b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        var clip = p.finalClipRegion;
        float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
        float left = b.min.x + hx, right = b.max.x - hx, bottom = b.min.y + hy, top = b.max.y - hy;
        if (p.clipping == UIDrawCall.Clipping.SoftClip) { left -= p.clipSoftness.x; right += p.clipSoftness.x; bottom -= p.clipSoftness.y; top += p.clipSoftness.y; }
        float ox = Mathf.Lerp(left, right, x), oy = Mathf.Lerp(top, bottom, y);
        MoveRelative(new Vector3(canMoveHorizontally ? clip.x - ox : 0f, canMoveVertically ? clip.y - oy : 0f, 0f));
    }
    public void ResetPosition() => ResetPosition(false);
    /// <summary>Project-specific overload: back to the content pivot's corner.</summary>
    public void ResetPosition(bool updateScrollbars)
    {
        var pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y, updateScrollbars);
    }
    public bool RestrictWithinBounds(bool instant) => RestrictWithinBounds(instant, true, true);
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        var p = panel;
        if (p == null) return false;
        var b = bounds;
        var c = p.CalculateConstrainOffset(b.min, b.max);
        if (!horizontal) c.x = 0f;
        if (!vertical) c.y = 0f;
        // The constraint is applied at once even when instant is false, while NGUI springs it with
        // SpringPanel in that case when dragEffect is MomentumAndSpring.
        if (c.sqrMagnitude <= 0.1f) return false;
        MoveRelative(c);
        currentMomentum = Vector3.zero;
        return true;
    }
    public void DisableSpring() { var sp = GetComponent<SpringPanel>(); if (sp != null) sp.enabled = false; }
    /// <summary>
    /// Empty body: NGUI repositions the attached scrollbars here, so updateScrollbars arguments
    /// have no effect in this stub.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds) { }
    /// <summary>Stand-in drag notifications (UIDragScrollView forwards presses and drags here).</summary>
    public void Press(bool pressed) { if (!pressed && isDragging) { isDragging = false; onDragFinished?.Invoke(); onStoppedMoving?.Invoke(); } }
    /// <summary>
    /// This only flags the drag and fires onDragStarted, so unlike NGUI the content does not move
    /// with the drag, and onStoppedMoving fires on release rather than after momentum ends.
    /// </summary>
    public void Drag() { if (!isDragging) { isDragging = true; onDragStarted?.Invoke(); } }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
    void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject); }
    void OnPress(bool pressed) { if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed); }
    void OnDrag(Vector2 delta) { if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Drag(); }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();
    public static SpringPanel current;
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    /// <summary>Moves the panel's scroll view so its local position becomes pos (at once), then calls onFinished.</summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.AddMissingComponent<SpringPanel>();
        sp.target = pos; sp.strength = strength; sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
    /// <summary>
    /// The spring finishes in a single Update and ignores strength, where NGUI's SpringPanel eases
    /// toward target over several frames.
    /// </summary>
    void Update()
    {
        var sv = GetComponent<UIScrollView>();
        var rel = target - transform.localPosition;
        if (sv != null) sv.MoveRelative(rel); else transform.localPosition = target;
        enabled = false;
        current = this;
        try { onFinished?.Invoke(); } finally { current = null; }
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    public OnCenterCallback onCenter;
    public GameObject centeredObject { get; private set; }

    /// <summary>Springs the parent scroll view (on its next Update) so target sits at the panel's center, then onFinished;
    /// onCenter at once.</summary>
    public void CenterOn(Transform target)
    {
        if (target == null) return;
        var sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        var p = sv != null ? sv.panel : null;
        if (p != null)
        {
            var clip = p.finalClipRegion;
            var local = p.transform.InverseTransformPoint(target.position);
            var offset = new Vector3(sv.canMoveHorizontally ? local.x - clip.x : 0f, sv.canMoveVertically ? local.y - clip.y : 0f, 0f);
            SpringPanel.Begin(p.gameObject, p.transform.localPosition - offset, springStrength).onFinished = onFinished;
        }
        centeredObject = target.gameObject;
        onCenter?.Invoke(centeredObject);
        // Without a panel, onFinished still runs at once here, while NGUI's UICenterOnChild does
        // nothing in that case.
        if (p == null) onFinished?.Invoke();
    }
}

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();
    public static SpringPosition current;
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace, ignoreTimeScale;
    public OnFinished onFinished;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.AddMissingComponent<SpringPosition>();
        sp.target = pos; sp.strength = strength; sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        var cur = worldSpace ? transform.position : transform.localPosition;
        var next = NGUIMath.SpringLerp(cur, target, strength, dt);
        if ((next - target).sqrMagnitude < 0.01f) next = target;
        if (worldSpace) transform.position = next; else transform.localPosition = next;
        if (next != target) return;
        enabled = false;
        current = this;
        try { onFinished?.Invoke(); } finally { current = null; }
    }
}

public class UIDragDropRoot : MonoBehaviour
{
    public static Transform root;
    void OnEnable() => root = transform;
    void OnDisable() { if (root == transform) root = null; }
}

/// <summary>NGUI drag & drop item (protected members and virtuals as the game's subclasses use them;
/// Update is public virtual and EnableDragScrollView returns IEnumerator in this project's NGUI).</summary>
public class UIDragDropItem : MonoBehaviour
{
    public enum Restriction { None, Horizontal, Vertical, PressAndHold }
    public static readonly List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

    public Restriction restriction = Restriction.None;
    public float pressAndHoldDelay = 1f;
    public bool interactable = true;
    /// <summary>A copy is dragged (and gets the drag events); this item stays in place.</summary>
    public bool cloneOnDrag;

    protected Transform mTrans, mParent;
    protected Collider mCollider;
    protected Collider2D mCollider2D;
    protected UIButton mButton;
    protected UIRoot mRoot;
    protected UIGrid mGrid;
    protected UITable mTable;
    protected UIDragScrollView mDragScrollView;
    protected float mDragStartTime;
    protected bool mPressed, mDragging;
    protected UICamera.MouseOrTouch mTouch;

    protected virtual void Awake()
    {
        mTrans = transform;
        mCollider = GetComponent<Collider>();
        mCollider2D = GetComponent<Collider2D>();
    }
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { if (mDragging) StopDragging(UICamera.hoveredObject); }
    protected virtual void Start()
    {
        mButton = GetComponent<UIButton>();
        mDragScrollView = GetComponent<UIDragScrollView>();
    }
    protected virtual void OnPress(bool isPressed)
    {
        if (!interactable || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) return;
        if (isPressed)
        {
            if (!mPressed) { mTouch = UICamera.currentTouch; mDragStartTime = Time.unscaledTime + pressAndHoldDelay; mPressed = true; }
        }
        else if (mPressed && mTouch == UICamera.currentTouch) { mPressed = false; if (!mDragging) mTouch = null; }
    }
    public virtual void Update()
    {
        if (restriction == Restriction.PressAndHold && mPressed && !mDragging && mDragStartTime < Time.unscaledTime) StartDragging();
    }
    protected virtual void OnDragStart()
    {
        if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
        if (restriction == Restriction.PressAndHold) return;
        StartDragging();
    }
    public virtual void StartDragging()
    {
        if (!interactable || mDragging) return;
        if (cloneOnDrag)
        {
            mPressed = false;
            var clone = NGUITools.AddChild(mTrans.parent.gameObject, gameObject);
            clone.transform.localPosition = mTrans.localPosition;
            if (mTouch != null) mTouch.current = mTouch.pressed = mTouch.dragged = mTouch.last = clone;
            var item = clone.GetComponent<UIDragDropItem>();
            item.mTouch = mTouch; item.mPressed = true; item.mDragging = true;
            item.Start();
            item.OnDragDropStart();
            mTouch = null;
            return;
        }
        mDragging = true;
        OnDragDropStart();
    }
    protected virtual void OnDrag(Vector2 delta)
    {
        if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
        // NGUI uses Horizontal and Vertical in OnDragStart to decide from totalDelta whether a
        // drag may start, and scales delta by the UIRoot's pixelSizeAdjustment; this stub instead
        // zeroes the other axis and moves by the raw delta.
        if (restriction == Restriction.Horizontal) delta.y = 0f;
        else if (restriction == Restriction.Vertical) delta.x = 0f;
        OnDragDropMove(delta);
    }
    protected virtual void OnDragEnd()
    {
        if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
        StopDragging(UICamera.hoveredObject);
    }
    public void StopDragging(GameObject go)
    {
        if (!mDragging) return;
        mDragging = false;
        OnDragDropRelease(go);
    }
    protected virtual void OnDragDropStart()
    {
        if (!draggedItems.Contains(this)) draggedItems.Add(this);
        if (mDragScrollView != null) mDragScrollView.enabled = false;
        if (mButton != null) mButton.isEnabled = false;
        else if (mCollider != null) mCollider.enabled = false;
        else if (mCollider2D != null) mCollider2D.enabled = false;
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
        var pos = mTrans.localPosition; pos.z = 0f; mTrans.localPosition = pos;
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
    }
    protected virtual void OnDragDropMove(Vector2 delta) => mTrans.localPosition += (Vector3)delta;
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        if (mButton != null) mButton.isEnabled = true;
        else if (mCollider != null) mCollider.enabled = true;
        else if (mCollider2D != null) mCollider2D.enabled = true;
        // The item always goes back to its first parent whatever surface is, and a clone is never
        // destroyed, while NGUI reparents to a UIDragDropContainer under the surface and destroys
        // a dropped clone.
        mTrans.parent = mParent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (mDragScrollView != null && gameObject.activeInHierarchy) StartCoroutine(EnableDragScrollView());
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
        OnDragDropEnd();
    }
    protected virtual void OnDragDropEnd() => draggedItems.Remove(this);
    protected IEnumerator EnableDragScrollView()
    {
        yield return new WaitForEndOfFrame();
        if (mDragScrollView != null) mDragScrollView.enabled = true;
    }
}
