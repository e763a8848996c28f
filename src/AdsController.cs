using UnityEngine;

/// <summary>
/// Video adverts. No advert network is reached from here: no advert is ever available or playing.
/// </summary>
public class AdsController : MonoBehaviour
{
	public static AdsController instance;

	public static bool IsPlaying { get; private set; }

	/// <summary>The sponsored hero whose advert was watched last.</summary>
	public string heroName;

	void Awake()
	{
		instance = this;
	}

	public bool isAdvertAvailable()
	{
		return false;
	}
}
