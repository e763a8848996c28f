/*
 * Lists the team identifiers; None is zero, so the default value means no team.
 */
namespace Common
{
	public enum PlayerTeam { None = 0, Red = 1, Blue = 2 }
}
