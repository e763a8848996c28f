using UnityEngine;

/// <summary>
/// Video adverts. IsPlaying holds while an advert is on screen.
/// </summary>
public class AdsController : MonoBehaviour
{
	public static AdsController instance;

	public static bool IsPlaying { get; private set; }

	void Awake()
	{
		instance = this;
	}
}
