// Stand-in for the RageSpline plug-in, written for this project: only the types that the game's spline interfaces
// (ISplineOutline) name. No splines are drawn here.
public class Spline
{
    public enum OutlineType { }

    public enum CornerType { }
}
