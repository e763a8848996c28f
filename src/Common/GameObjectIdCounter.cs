namespace Common
{
    /// <summary>
    /// Hands out object ids in order; the battle's factories share one counter.
    /// </summary>
    public class GameObjectIdCounter
    {
        public int next;

        public int Next()
        {
            return next++;
        }
    }
}
