/*
 * Holds the message type string for assigning a team mate.
 */
namespace TeamMateFinder
{
    public class TeamMateFinder
    {

        public const string ASSIGN_TEAM_MATE = "TeamMateFinderAssignTeamMate";

        public TeamMateFinder()
        {
        }
    }
}
