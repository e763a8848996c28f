using UnityEngine;

/// <summary>
/// The platform's game services (sign-in, achievements). None is reached from here, so no sign-in is ever in
/// progress.
/// </summary>
public class GameServicesManager : MonoBehaviour
{
	public static bool LoginInProgress { get; private set; }

	/// <summary>
	/// Reports the player's achievements to the signed-in game services; with none signed in there is no one to
	/// report to.
	/// </summary>
	public void UpdateAchievements()
	{
	}
}
