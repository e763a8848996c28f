// Stand-in for NGUI, written for this project: UIRect/UIWidget family and UIPanel hold their values; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }

public abstract class UIRect : MonoBehaviour
{
    Transform anchorTarget;
    public abstract float alpha { get; set; }
    public virtual float finalAlpha { get { var p = parent; return alpha * (p != null && p != this ? p.finalAlpha : 1f); } }
    public Transform cachedTransform => transform;
    public GameObject cachedGameObject => gameObject;
    public UIRect parent { get { for (var t = transform.parent; t != null; t = t.parent) { var r = t.GetComponent<UIRect>(); if (r != null) return r; } return null; } }
    public UIRoot root => NGUITools.FindInParents<UIRoot>(gameObject);
    public bool isAnchored => anchorTarget != null;
    public Transform anchor => anchorTarget;
    public void SetAnchor(Transform t) => anchorTarget = t;
    public void SetAnchor(GameObject go) => anchorTarget = go != null ? go.transform : null;
    /// <summary>
    /// This stub does nothing here: the anchor target is only stored and read back. NGUI's version
    /// moves the rect so that it follows its anchors.
    /// </summary>
    public void UpdateAnchors() { }
    public virtual void ParentHasChanged() { }
    public virtual void Invalidate(bool includeChildren) { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public delegate void OnDimensionsChanged();

    protected Color mColor = Color.white;
    protected int mWidth = 100, mHeight = 100, mDepth;
    protected Pivot mPivot = Pivot.Center;
    protected Texture mTexture;
    protected Material mMat;
    public OnDimensionsChanged onChange;
    public bool autoResizeBoxCollider;

    public Color color { get => mColor; set { if (!mColor.Equals(value)) { mColor = value; MarkAsChanged(); } } }
    public override float alpha { get => mColor.a; set { var c = mColor; c.a = value; color = c; } }
    public int depth { get => mDepth; set => mDepth = value; }
    public virtual int minWidth => 2;
    public virtual int minHeight => 2;
    public int width { get => mWidth; set { var v = Mathf.Max(value, minWidth); if (v != mWidth) { mWidth = v; Resized(); } } }
    public int height { get => mHeight; set { var v = Mathf.Max(value, minHeight); if (v != mHeight) { mHeight = v; Resized(); } } }
    public Vector2 localSize => new Vector2(mWidth, mHeight);
    public void SetDimensions(int w, int h) { width = w; height = h; }
    public Pivot pivot { get => mPivot; set => mPivot = value; }
    public Vector2 pivotOffset => NGUIMath.GetPivotOffset(mPivot);
    public virtual Texture mainTexture { get => mTexture ?? mMat?.mainTexture; set => mTexture = value; }
    public virtual Material material { get => mMat; set => mMat = value; }
    public bool isVisible => enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f;
    public UIPanel panel => NGUITools.FindInParents<UIPanel>(gameObject);

    void Resized()
    {
        if (autoResizeBoxCollider) { var box = GetComponent<BoxCollider>(); if (box != null) NGUITools.UpdateWidgetCollider(box, true); }
        onChange?.Invoke();
    }
    /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] localCorners
    {
        get
        {
            var po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }
    public Vector3[] worldCorners => localCorners.Select(c => transform.TransformPoint(c)).ToArray();
    public Bounds CalculateLocalBounds() { var c = localCorners; var b = new Bounds(c[0], Vector3.zero); b.Encapsulate(c[2]); return b; }
    /// <summary>
    /// MarkAsChanged and MakePixelPerfect are empty in this stub. In NGUI, MarkAsChanged flags the
    /// widget for redrawing and MakePixelPerfect resizes it to its texture or sprite.
    /// </summary>
    public virtual void MarkAsChanged() { }
    public virtual void MakePixelPerfect() { }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
    protected float mFillAmount = 1f;
    public Type type { get; set; } = Type.Simple;
    public FillDirection fillDirection { get; set; } = FillDirection.Radial360;
    public bool invert { get; set; }
    public float fillAmount { get => mFillAmount; set { var v = Mathf.Clamp01(value); if (v != mFillAmount) { mFillAmount = v; MarkAsChanged(); } } }
}

/// <summary>NGUI sprite atlas (holds the sprite names it contains; not checked by UISprite).</summary>
public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    public List<string> spriteNames = new List<string>();
    public Texture texture => spriteMaterial != null ? spriteMaterial.mainTexture : null;
    public List<string> GetListOfSprites() => new List<string>(spriteNames);
}

public class UISprite : UIBasicSprite
{
    protected UIAtlas mAtlas;
    protected string mSpriteName = "";
    public UIAtlas atlas { get => mAtlas; set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } } }
    public string spriteName { get => mSpriteName; set { if (mSpriteName != value) { mSpriteName = value ?? ""; MarkAsChanged(); } } }
    public bool isValid => mAtlas != null && !string.IsNullOrEmpty(mSpriteName);
    public override Material material { get => mAtlas != null ? mAtlas.spriteMaterial : mMat; set => mMat = value; }
    public override Texture mainTexture { get => mAtlas != null ? mAtlas.texture : base.mainTexture; set => base.mainTexture = value; }
}

public class UITexture : UIBasicSprite
{
    public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    public override Texture mainTexture { get => mTexture; set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } } }
}

public class UI2DSprite : UIBasicSprite
{
    Sprite mSprite;
    public Sprite sprite2D { get => mSprite; set { if (mSprite != value) { mSprite = value; MarkAsChanged(); } } }
    public override Texture mainTexture { get => mSprite != null ? mSprite.texture : mTexture; set => mTexture = value; }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    protected string mText = "";
    public string text { get => mText; set { var v = value ?? ""; if (mText != v) { mText = v; MarkAsChanged(); } } }
    /// <summary>
    /// This stub returns the raw text. NGUI gives the text after its wrapping, shrinking and line
    /// limits are applied.
    /// </summary>
    public string processedText => mText;
    public int fontSize { get; set; } = 16;
    public Overflow overflowMethod { get; set; } = Overflow.ShrinkContent;
    public bool supportEncoding { get; set; } = true;
    public int maxLineCount { get; set; }
    public Font trueTypeFont { get; set; }
}


public class UIRoot : MonoBehaviour
{
    public static readonly List<UIRoot> list = new List<UIRoot>();
    public int manualWidth = 1280, manualHeight = 720;
    /// <summary>
    /// Both values are fixed in this stub: activeHeight is always manualHeight and
    /// pixelSizeAdjustment is always 1. NGUI derives them from the root's scaling style and the
    /// screen height.
    /// </summary>
    public int activeHeight => manualHeight;
    public float pixelSizeAdjustment => 1f;
    public static float GetPixelSizeAdjustment(GameObject go) => 1f;
    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
}

public class UIDrawCall
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
}

/// <summary>NGUI panel: depth, alpha and a clip region (center x,y and size z,w in local space, moved by clipOffset).</summary>
public class UIPanel : UIRect
{
    public static readonly List<UIPanel> list = new List<UIPanel>();
    public delegate void OnClippingMoved(UIPanel panel);
    float mAlpha = 1f;
    int mDepth;
    Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    Vector2 mClipOffset, mClipSoftness = new Vector2(4f, 4f);
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public OnClippingMoved onClipMove;
    public bool softBorderPadding = true;
    public int sortingOrder;

    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    public int depth { get => mDepth; set => mDepth = value; }
    public Vector4 baseClipRegion { get => mClipRange; set => mClipRange = value; }
    public Vector2 clipOffset { get => mClipOffset; set { if (!mClipOffset.Equals(value)) { mClipOffset = value; onClipMove?.Invoke(this); } } }
    public Vector2 clipSoftness { get => mClipSoftness; set => mClipSoftness = value; }
    public bool hasClipping => clipping == UIDrawCall.Clipping.SoftClip || clipping == UIDrawCall.Clipping.TextureMask;
    public Vector4 finalClipRegion => clipping == UIDrawCall.Clipping.None
        ? new Vector4(0f, 0f, Screen.width, Screen.height)
        : new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
    public Vector3[] localCorners
    {
        get { var c = finalClipRegion; float x0 = c.x - c.z * 0.5f, y0 = c.y - c.w * 0.5f, x1 = x0 + c.z, y1 = y0 + c.w; return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) }; }
    }
    public Vector3[] worldCorners => localCorners.Select(c => transform.TransformPoint(c)).ToArray();
    public Vector2 GetViewSize() { var c = finalClipRegion; return new Vector2(c.z, c.w); }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() => list.Remove(this);

    /// <summary>
    /// Both IsVisible overloads always return true in this stub, and Refresh does nothing. NGUI
    /// tests the widget or point against the panel's clip region.
    /// </summary>
    public bool IsVisible(UIWidget w) => true;
    public bool IsVisible(Vector3 worldPos) => true;
    public void Refresh() { }

    public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        var c = finalClipRegion;
        float hx = c.z * 0.5f, hy = c.w * 0.5f;
        var areaMin = new Vector2(c.x - hx, c.y - hy);
        var areaMax = new Vector2(c.x + hx, c.y + hy);
        if (clipping == UIDrawCall.Clipping.SoftClip && softBorderPadding) { areaMin += mClipSoftness; areaMax -= mClipSoftness; }
        return NGUIMath.ConstrainRect(min, max, areaMin, areaMax);
    }
    /// <summary>Moves target (immediately) so that targetBounds fits the clip region; true if it moved.</summary>
    public bool ConstrainTargetToBounds(Transform target, ref Bounds targetBounds, bool immediate)
    {
        if (clipping == UIDrawCall.Clipping.None) return false;
        var offset = CalculateConstrainOffset(targetBounds.min, targetBounds.max);
        if (offset.sqrMagnitude <= 0f) return false;
        target.localPosition += offset;
        targetBounds.center += offset;
        return true;
    }
    public bool ConstrainTargetToBounds(Transform target, bool immediate)
    {
        var b = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
        return ConstrainTargetToBounds(target, ref b, immediate);
    }
}
