using UnityEngine;

/// <summary>
/// The slot reel of the gatcha panel: it turns while a box unlocks and stops on the result once the box opens;
/// Restart sets it turning again for the next box.
/// </summary>
public class GatchaSlotCenter : MonoBehaviour
{
	public bool Spinning { get; private set; }

	public void Restart()
	{
		Spinning = true;
	}

	public void StopWithResult()
	{
		Spinning = false;
	}
}
