// Stand-in for the RageSpline plug-in, written for this project: only the types that the game's spline interfaces
// (ISplineOutline) name, and the group whose opacity LanesFaderTutorial fades. No splines are drawn here.
public class Spline
{
    public enum OutlineType { }

    public enum CornerType { }
}

/// <summary>
/// A group of splines drawn together; OpacityMult multiplies the opacity of every spline under it (1 = as drawn).
/// </summary>
public class RageGroup : UnityEngine.MonoBehaviour
{
    public float OpacityMult = 1f;
}
