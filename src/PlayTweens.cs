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
        foreach (var tween in go.GetComponentsInChildren<UITweener>(true))
        {
            if (tween.tweenGroup == group)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }
}
