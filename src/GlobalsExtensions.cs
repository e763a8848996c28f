using UnityEngine;

/// <summary>
/// Scene position of a lane position, read off the battle's globals.
/// </summary>
public static class GlobalsExtensions
{
    public static Vector3 GetPosition(this Common.Globals globals, float posx, int lane)
    {
        return CoreGame.GameUtils.GetPosition(globals, posx, lane);
    }
}
