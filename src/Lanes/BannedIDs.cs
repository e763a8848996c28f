/*
 * Holds one string id and carries no other state or behavior.
 */
namespace Lanes
{
    public class BannedIDs
    {
        public string id;
    }
} //Lanes
