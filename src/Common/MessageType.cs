namespace Common
{
    /// <summary>
    /// Values carried by development messages to the battle server.
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// The result DevelopmentEndMatch asks for, seen from the sender's team.
        /// </summary>
        public enum EndMatchResult { Win, Lose, Draw }
    }
}
