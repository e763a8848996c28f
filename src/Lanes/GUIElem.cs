/*
 * Data record mapping an id to a tid string and an obj string.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class GUIElem
    {
        public string id;
        public string tid;
        public string obj;
    }
} //Lanes
