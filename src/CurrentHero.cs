/// <summary>
/// The hero the menus show now.
/// </summary>
public static class CurrentHero
{
	public static string id;
}
