using UnityEngine;

public static class UnityExtension
{
	/// <summary>
	/// The first descendant of go with this name, nearest levels first; null when there is none.
	/// </summary>
	public static GameObject GetChildByName(GameObject go, string name)
	{
		Transform child = go.transform.FindDeepChild(name);
		return child == null ? null : child.gameObject;
	}
}
