using UnityEngine;

public static class UnityExtension
{
    /// <summary>
    /// The first descendant with this name, nearest levels first; null when there is none.
    /// </summary>
    public static GameObject GetChildByName(this GameObject go, string name)
    {
        var child = go.transform.FindDeepChild(name);
        return child == null ? null : child.gameObject;
    }
}
