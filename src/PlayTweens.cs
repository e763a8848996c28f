using UnityEngine;

/// <summary>
/// Plays the tweens of one tween group on an object and its children.
/// </summary>
public static class PlayTweens
{
    /// <summary>
    /// Every tween of the group, active or not, starts again from its beginning and plays forward.
    /// </summary>
    public static void ResetAndPlay(GameObject go, int group)
    {
        foreach (var tween in Tweens(go, t => t.tweenGroup == group))
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }
    }

    /// <summary>
    /// The same for the tweens of one kind (a UITweener subclass).
    /// </summary>
    public static void ResetAndPlay(GameObject go, System.Type kind)
    {
        foreach (var tween in Tweens(go, kind.IsInstanceOfType))
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }
    }

    /// <summary>
    /// Every tween of the group starts again from its end and plays backwards.
    /// </summary>
    public static void ResetAndPlayReverse(GameObject go, int group)
    {
        foreach (var tween in Tweens(go, t => t.tweenGroup == group))
        {
            tween.tweenFactor = 1f;
            tween.Sample(1f, false);
            tween.PlayReverse();
        }
    }

    /// <summary>
    /// Every tween of the group goes back to its beginning and stops.
    /// </summary>
    public static void ResetTweens(GameObject go, int group)
    {
        Stop(Tweens(go, t => t.tweenGroup == group));
    }

    public static void ResetTweens(GameObject go, System.Type kind)
    {
        Stop(Tweens(go, kind.IsInstanceOfType));
    }

    static void Stop(System.Collections.Generic.IEnumerable<UITweener> tweens)
    {
        foreach (var tween in tweens)
        {
            tween.tweenFactor = 0f;
            tween.Sample(0f, false);
            tween.enabled = false;
        }
    }

    static System.Collections.Generic.IEnumerable<UITweener> Tweens(GameObject go, System.Func<UITweener, bool> match)
    {
        return System.Linq.Enumerable.Where(go.GetComponentsInChildren<UITweener>(true), match);
    }
}
