namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// Different kinds of custom authentication.
    /// Most notable difference: Steam requires a ticket (retrieved using the Steam SDK).
    /// </summary>
    /// <remarks>
    /// Used by: AuthenticationValues.
    /// </remarks>
    public enum CustomAuthenticationType : byte
    {
        /// <summary>
        /// Use a custom authentification service. Currently the only implemented option.
        /// </summary>
        Custom = 0,

        /// <summary>
        /// Authenticates users by their Steam Account. Set auth values accordingly!
        /// </summary>
        Steam = 1,

        /// <summary>
        /// Authenticates users by their Facebook Account. Set auth values accordingly!
        /// </summary>
        Facebook = 2,

        /// <summary>
        /// Disables custom authentification. Same as not providing any AuthenticationValues for connect (more precisely for OpLogin).
        /// </summary>
        None = byte.MaxValue
    }
}
