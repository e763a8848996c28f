/*
 * Data record naming a token by id and name.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class Token
    {
        public string id;
        public string name;
    }
} //Lanes
