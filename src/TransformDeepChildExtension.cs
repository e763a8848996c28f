/*
 * Breadth-first search of a transform's descendants by name: a queue visits them level by level,
 * so the shallowest match wins, and the parent itself is never compared.
 */
using UnityEngine;

public static class TransformDeepChildExtension
{
    /// <summary>
    /// The first descendant with this name, nearest levels first.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        var queue = new System.Collections.Generic.Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            Transform t = queue.Dequeue();
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                queue.Enqueue(child);
            }
        }
        // No descendant matched, which is also the result when the parent has no children.
        return null;
    }
}
