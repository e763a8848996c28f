/// <summary>
/// The platform's game services (sign-in, achievements). None is reached from here, so no sign-in is ever in
/// progress.
/// </summary>
public static class GameServicesManager
{
	public static bool LoginInProgress { get; private set; }
}
