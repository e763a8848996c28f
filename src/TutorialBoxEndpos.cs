using UnityEngine;

/// <summary>
/// Marks the gatcha panel's end position: a box dropped on the object that holds it starts unlocking.
/// </summary>
public class TutorialBoxEndpos : MonoBehaviour
{
}
