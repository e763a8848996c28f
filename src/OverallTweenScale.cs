using UnityEngine;

/// <summary>
/// Scales the whole object (a notice popping in).
/// </summary>
public class OverallTweenScale : TweenScale
{
}
