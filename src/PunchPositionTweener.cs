using UnityEngine;

/// <summary>
/// A punch: the object moves from its place towards the punch position and comes back.
/// </summary>
public class PunchPositionTweener : TweenPosition
{
    protected override void OnUpdate(float factor, bool isFinished)
    {
        float f = Mathf.Sin(factor * Mathf.PI);
        value = from * (1f - f) + to * f;
    }
}
