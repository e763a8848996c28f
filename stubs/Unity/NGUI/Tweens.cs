// Stand-in for NGUI, written for this project: tweens advance in Update with (unscaled) frame time, apply the final
// value at the end and run onFinished once; UIPlayTween plays a target's tweens; TypewriterEffect reveals text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public bool ignoreTimeScale = true;
    public float delay, duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime, mDuration, mAmountPerDelta = 1000f, mFactor;

    public float amountPerDelta
    {
        get
        {
            if (duration == 0f) return 1000f;
            if (mDuration != duration) { mDuration = duration; mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta); }
            return mAmountPerDelta;
        }
    }
    public float tweenFactor { get => mFactor; set => mFactor = Mathf.Clamp01(value); }
    /// <summary>1 while playing forward, -1 in reverse (AnimationOrTween.Direction values).</summary>
    public int direction => amountPerDelta < 0f ? -1 : 1;

    protected virtual void Start() { DoUpdate(); }
    void Update() => DoUpdate();

    void DoUpdate()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
        if (!mStarted) { delta = 0f; mStarted = true; mStartTime = time + delay; }
        if (time < mStartTime) return;
        mFactor += duration == 0f ? 1f : amountPerDelta * delta;
        if (style == Style.Loop) { if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor); }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
        }
        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != this)
            {
                var before = current; current = this;
                try { EventDelegate.Execute(onFinished); }
                finally { current = before; }
            }
        }
        else Sample(mFactor, false);
    }

    public void SetOnFinished(EventDelegate.Callback del) => EventDelegate.Set(onFinished, del);
    public void AddOnFinished(EventDelegate.Callback del) => EventDelegate.Add(onFinished, del);

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); break;
            case Method.EaseOut: val = Mathf.Sin(0.5f * Mathf.PI * val); break;
            case Method.EaseInOut: val = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * val); break;
        }
        OnUpdate(animationCurve != null && animationCurve.length > 0 ? animationCurve.Evaluate(val) : val, isFinished);
    }

    public void Play() => Play(true);
    public void PlayForward() => Play(true);
    public void PlayReverse() => Play(false);
    public virtual void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        if (!enabled) { enabled = true; mStarted = false; }
        DoUpdate();
    }
    public void Toggle()
    {
        mAmountPerDelta = mFactor > 0f ? -amountPerDelta : Mathf.Abs(amountPerDelta);
        enabled = true;
    }
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }
    protected abstract void OnUpdate(float factor, bool isFinished);

    public static T Begin<T>(GameObject go, float duration, float delay = 0f) where T : UITweener
    {
        var comp = go.GetComponents<T>().FirstOrDefault(t => t.tweenGroup == 0) ?? go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.delay = delay;
        comp.mFactor = 0f;
        comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
        comp.style = Style.Once;
        comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        comp.enabled = true;
        return comp;
    }
    protected static void FinishAtOnce(UITweener t, float duration) { if (duration <= 0f) { t.Sample(1f, true); t.enabled = false; } }
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    UIRect mRect; Material mMat; bool mCached;
    void Cache()
    {
        mCached = true;
        mRect = GetComponent<UIRect>();
        var r = mRect == null ? GetComponent<Renderer>() : null;
        if (r != null) mMat = r.material; else if (mRect == null) mRect = GetComponentInChildren<UIRect>();
    }
    /// <summary>Alpha of the UIRect on this object (else its renderer's material, else a UIRect below it).</summary>
    public float value
    {
        get { if (!mCached) Cache(); return mRect != null ? mRect.alpha : mMat != null ? mMat.color.a : 1f; }
        set
        {
            if (!mCached) Cache();
            if (mRect != null) mRect.alpha = value;
            else if (mMat != null) { var c = mMat.color; c.a = value; mMat.color = c; }
        }
    }
    protected override void OnUpdate(float factor, bool isFinished) => value = Mathf.Lerp(from, to, factor);
    public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay = 0f)
    {
        var t = Begin<TweenAlpha>(go, duration, delay);
        t.from = t.value; t.to = alpha;
        FinishAtOnce(t, duration);
        return t;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    public bool worldSpace;
    public Vector3 value
    {
        get => worldSpace ? transform.position : transform.localPosition;
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }
    protected override void OnUpdate(float factor, bool isFinished) => value = from * (1f - factor) + to * factor;
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) => Begin(go, duration, pos, false);
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        var t = Begin<TweenPosition>(go, duration);
        t.worldSpace = worldSpace;
        t.from = t.value; t.to = pos;
        FinishAtOnce(t, duration);
        return t;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    public bool updateTable;
    public Vector3 value { get => transform.localScale; set => transform.localScale = value; }
    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
        if (updateTable) { var table = NGUITools.FindInParents<UITable>(gameObject); if (table != null) table.repositionNow = true; }
    }
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var t = Begin<TweenScale>(go, duration);
        t.from = t.value; t.to = scale;
        FinishAtOnce(t, duration);
        return t;
    }
}

/// <summary>Plays the tweens (of tweenGroup) on tweenTarget. playDirection / ifDisabledOnPlay / disableWhenFinished hold
/// the values of the game's AnimationOrTween.Direction / EnableCondition / DisableCondition enums as ints.</summary>
public class UIPlayTween : MonoBehaviour
{
    public static UIPlayTween current;
    public GameObject tweenTarget;
    public int tweenGroup;
    public int playDirection = 1;            // -1 Reverse, 0 Toggle, 1 Forward
    public bool resetOnPlay, resetIfDisabled;
    public int ifDisabledOnPlay;             // 0 DoNothing, 1 EnableThenPlay, 2 IgnoreDisabledState
    public int disableWhenFinished;          // -1 after reverse, 0 never, 1 after forward
    public bool includeChildren;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    int mActive;

    /// <summary>
    /// This stub plays only on click. NGUI's version lets a trigger setting pick the event that
    /// starts playback, such as hover, press or select.
    /// </summary>
    void OnClick() { if (enabled) Play(true); }

    public void Play(bool forward)
    {
        var go = tweenTarget == null ? gameObject : tweenTarget;
        if (!NGUITools.GetActive(go))
        {
            if (ifDisabledOnPlay != 1) return;
            NGUITools.SetActive(go, true);
        }
        var tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
        mActive = 0;
        int dir = forward ? playDirection : -playDirection;
        foreach (var tw in tweens)
        {
            if (tw.tweenGroup != tweenGroup) continue;
            if (!NGUITools.GetActive(tw.gameObject))
            {
                if (ifDisabledOnPlay != 1) continue;
                NGUITools.SetActive(tw.gameObject, true);
            }
            mActive++;
            if (dir == 0) tw.Toggle();
            else
            {
                if (resetOnPlay || (resetIfDisabled && !tw.enabled)) { tw.Play(dir > 0); tw.ResetToBeginning(); }
                tw.Play(dir > 0);
            }
            EventDelegate.Add(tw.onFinished, OnTweenFinished, true);
        }
        if (mActive == 0) Finish(dir);
    }
    void OnTweenFinished()
    {
        if (--mActive > 0) return;
        Finish(UITweener.current != null ? UITweener.current.direction : 1);
    }
    void Finish(int dir)
    {
        var before = current; current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = before; }
        var go = tweenTarget == null ? gameObject : tweenTarget;
        if (disableWhenFinished != 0 && dir == disableWhenFinished) NGUITools.SetActive(go, false);
    }
}

/// <summary>Reveals its UILabel's text at charsPerSecond (unscaled time), then runs onFinished.</summary>
public class TypewriterEffect : MonoBehaviour
{
    public static TypewriterEffect current;
    public int charsPerSecond = 20;
    public float delayOnPeriod, delayOnNewLine;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    UILabel mLabel; string mFullText = ""; int mOffset; float mNextChar; bool mReset = true, mActive;

    public bool isActive => mActive;
    public void ResetToBeginning() { Finish(false); mReset = true; mActive = true; Update(); }
    public void Finish() => Finish(true);
    void Finish(bool notify)
    {
        if (!mActive) return;
        mActive = false;
        if (!mReset && mLabel != null) { mOffset = mFullText.Length; mLabel.text = mFullText; }
        if (notify) Notify();
    }
    void Notify() { var before = current; current = this; try { EventDelegate.Execute(onFinished); } finally { current = before; } }
    void OnEnable() { mReset = true; mActive = true; }
    void OnDisable() => Finish();
    void Update()
    {
        if (!mActive) return;
        if (mReset)
        {
            mReset = false; mOffset = 0;
            mLabel = GetComponent<UILabel>();
            mFullText = mLabel != null ? mLabel.text : "";
            mNextChar = Time.unscaledTime;
        }
        if (mLabel == null) { mActive = false; return; }
        while (mOffset < mFullText.Length && mNextChar <= Time.unscaledTime)
        {
            // Every character is revealed one at a time, markup included. NGUI's effect can skip
            // encoded symbols such as color tags and can fade characters in; this stub does
            // neither.
            char c = mFullText[mOffset++];
            mNextChar += 1f / Mathf.Max(1, charsPerSecond) + (c == '.' || c == '!' || c == '?' ? delayOnPeriod : c == '\n' ? delayOnNewLine : 0f);
        }
        mLabel.text = mFullText.Substring(0, mOffset);
        if (mOffset >= mFullText.Length) { mActive = false; Notify(); }
    }
}
