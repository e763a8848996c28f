// The parts that the scene builders put under a root object, as Unity's scene files and prefabs would hold them.
using System;
using UnityEngine;

static class SceneParts
{
	/// <summary>
	/// A child object of parent named name, with the given components.
	/// </summary>
	internal static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject child = NGUITools.AddChild(parent);
		child.name = name;
		foreach (Type type in components)
			child.AddComponent(type);
		return child;
	}

	/// <summary>
	/// A part named name under parent (or, for a prefab, belonging to it): the object itself, its transform or a new
	/// component of type.
	/// </summary>
	internal static object Part(GameObject parent, bool prefab, string name, Type type)
	{
		GameObject part = prefab ? UnityHost.CreatePrefab(name) : Child(parent, name);
		part.transform.SetParent(parent.transform, false);
		if (type == typeof(GameObject))
			return part;
		return type == typeof(Transform) ? part.transform : part.AddComponent(type);
	}
}
