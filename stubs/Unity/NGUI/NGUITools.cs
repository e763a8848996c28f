// Stand-in for NGUI, written for this project: NGUITools and NGUIMath helpers.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    public static float soundVolume { get; set; } = 1f;

    public static GameObject AddChild(GameObject parent) => AddChild(parent, true);
    public static GameObject AddChild(GameObject parent, bool undo)
    {
        var go = new GameObject();
        if (parent != null)
        {
            var t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero; t.localRotation = Quaternion.identity; t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
    /// <summary>Instantiates prefab under parent (local position/rotation reset, scale one, parent's layer), keeping the prefab's name.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        if (prefab == null) return null;
        var go = Object.Instantiate(prefab);
        go.name = prefab.name;
        if (parent != null)
        {
            var t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero; t.localRotation = Quaternion.identity; t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        var go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }
    public static T AddMissingComponent<T>(this GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

    /// <summary>Detaches the object (so it stops counting as a child now) and destroys it at the end of the frame.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        if (obj is Transform tr) obj = tr.gameObject;
        if (obj is GameObject go) go.transform.SetParent(null, true);
        Object.Destroy(obj);
    }
    public static void DestroyImmediate(Object obj) { if (obj != null) Object.DestroyImmediate(obj); }
    public static void DestroyChildren(this Transform t)
    {
        if (t == null) return;
        while (t.childCount != 0)
        {
            var child = t.GetChild(0);
            child.SetParent(null, true);
            Object.Destroy(child.gameObject);
        }
    }

    public static BoxCollider AddWidgetCollider(GameObject go) => AddWidgetCollider(go, false);
    public static BoxCollider AddWidgetCollider(GameObject go, bool considerInactive)
    {
        if (go == null) return null;
        var box = go.AddMissingComponent<BoxCollider>();
        UpdateWidgetCollider(box, considerInactive);
        return box;
    }
    public static void UpdateWidgetCollider(BoxCollider box, bool considerInactive)
    {
        var w = box.GetComponent<UIWidget>();
        var b = w != null ? w.CalculateLocalBounds() : NGUIMath.CalculateRelativeWidgetBounds(box.transform, box.transform, considerInactive);
        box.center = b.center;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
    }

    public static int AdjustDepth(GameObject go, int adjustment)
    {
        if (go == null) return 0;
        if (go.GetComponent<UIPanel>() != null)
        {
            foreach (var p in go.GetComponentsInChildren<UIPanel>(true)) p.depth += adjustment;
            return 1;
        }
        foreach (var w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += adjustment;
        return 2;
    }

    /// <summary>The first enabled camera whose culling mask contains the layer (else the main camera).</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = layer >= 0 && layer < 32 ? 1 << layer : 0;
        var cams = Object.FindObjectsOfType<Camera>();
        return cams.FirstOrDefault(c => c.enabled && (c.cullingMask & mask) != 0) ?? Camera.main ?? cams.FirstOrDefault();
    }
    public static T FindInParents<T>(GameObject go) where T : Component => go == null ? null : FindInParents<T>(go.transform);
    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (var t = trans; t != null; t = t.parent) { var c = t.GetComponent<T>(); if (c != null) return c; }
        return null;
    }
    public static GameObject GetRoot(GameObject go) => go == null ? null : go.transform.root.gameObject;
    public static void MarkParentAsChanged(GameObject go)
    {
        if (go == null) return;
        foreach (var r in go.GetComponentsInChildren<UIRect>(true)) r.ParentHasChanged();
    }
    /// <summary>
    /// This stub plays nothing and always returns null from every PlaySound overload. NGUI's
    /// version plays the clip through an AudioSource and returns that source.
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip) => null;
    public static AudioSource PlaySound(AudioClip clip, float volume) => null;
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) => null;
    public static void SetActive(GameObject go, bool state) => SetActive(go, state, true);
    /// <summary>
    /// In this stub compatibilityMode is ignored and only go's own active flag changes. NGUI's
    /// version can also activate children in that mode and create the panels they need.
    /// </summary>
    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { if (go != null) go.SetActive(state); }
    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;
    public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
}

public static class NGUIMath
{
    /// <summary>Fraction of the remaining distance a spring covers in deltaTime (frame-rate independent).</summary>
    public static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        float k = Mathf.Clamp01(0.001f * strength);
        return 1f - (float)Math.Pow(1f - k, ms);
    }
    public static float SpringLerp(float from, float to, float strength, float deltaTime) => Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime) => Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));

    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        float x = pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom ? 0.5f
                : pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight ? 1f : 0f;
        float y = pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right ? 0.5f
                : pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight ? 1f : 0f;
        return new Vector2(x, y);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans) => CalculateRelativeWidgetBounds(trans, trans, false);
    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive) => CalculateRelativeWidgetBounds(trans, trans, considerInactive);
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) => CalculateRelativeWidgetBounds(relativeTo, content, false);
    /// <summary>Bounds of the widgets' rectangles (content and, if asked, its children) in relativeTo's local space; zero bounds if none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, bool considerChildren = true)
    {
        if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
        var widgets = considerChildren ? content.GetComponentsInChildren<UIWidget>(considerInactive) : content.GetComponents<UIWidget>();
        bool any = false;
        var b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (var w in widgets)
        {
            if (!considerInactive && !w.enabled) continue;
            foreach (var corner in w.worldCorners)
            {
                var p = relativeTo.InverseTransformPoint(corner);
                if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                else b.Encapsulate(p);
            }
        }
        return b;
    }

    /// <summary>Offset that moves the rectangle [minRect,maxRect] inside [minArea,maxArea] (or covers it when larger).</summary>
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        var offset = Vector2.zero;
        float cx = maxRect.x - minRect.x, cy = maxRect.y - minRect.y, ax = maxArea.x - minArea.x, ay = maxArea.y - minArea.y;
        if (cx > ax) { float d = cx - ax; minArea.x -= d; maxArea.x += d; }
        if (cy > ay) { float d = cy - ay; minArea.y -= d; maxArea.y += d; }
        if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
        if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
        if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
        if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
        return offset;
    }
}
