using Messages;

namespace Common
{
    /// <summary>
    /// Deep copies of the message records, for values that are split or scaled in place.
    /// </summary>
    public static class CopyProtoUtils
    {
        public static HitParams Copy(HitParams hitParams)
        {
            return hitParams.Copy();
        }
    }
}
