/*
 * Data record pairing a gacha id and type with a reward Bundle.
 */
using ServiceMessages;

namespace Lanes {
    [System.Diagnostics.DebuggerDisplay("{id}({type})")]
    public class Gacha {
        public string id;
        public string type;
        public Bundle reward;
    }
}
