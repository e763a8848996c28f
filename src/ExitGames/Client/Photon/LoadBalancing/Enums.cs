using ExitGames.Client.Photon;


namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Options for auto-joining game servers (on the Master Server).</summary>
    public enum MatchmakingMode : byte
    {
        /// <summary>Fills up rooms (oldest first) to get players together as fast as possible. Makes most sense with MaxPlayers &gt; 0 and games that can only start with more players.</summary>
        /// <remarks>Rooms are checked for being full. MaxPlayers = 0 means: no max!</remarks>
        FillRoom = 0,
        /// <summary>Distributes players across available rooms sequentially but takes filter into account. Without filter, rooms get players evenly distributed.</summary>
        SerialMatching = 1,
        /// <summary>Joins a (fully) random room. Expected properties must match but aside from this, any available room might be selected.</summary>
        /// <remarks>Rooms are NOT checked for being full. Players can re-join a room they just left.</remarks>
        RandomMatching = 2
    }


    /// <summary>
    /// The enum is byte-sized and Default is 0, so an unset join mode reads as Default.
    /// </summary>
    public enum JoinMode : byte
    {
        Default = 0,
        CreateIfNotExists = 1,
        JoinOrRejoin = 2,
        /// <summary>
        /// RejoinOnly is 3, the same number as JoinType.JoinOrCreateRoom. Casting between the two
        /// enums therefore changes the meaning.
        /// </summary>
        RejoinOnly = 3
    }


    /// <summary>Used by OpJoinRoom request.</summary>
    [System.FlagsAttribute]
    public enum PropertyTypeFlag : byte
    {
        None = 0x00,
        Game = 0x01,
        Actor = 0x02,
        /// <summary>
        /// GameAndActor is 3, the bitwise or of Game (1) and Actor (2).
        /// </summary>
        GameAndActor = Game | Actor,
    }


    /// <summary>Lobbies can get created with eventual settings for room creation. Each lobby keeps a set of available rooms.</summary>
    public enum LobbyType : byte
    {
        /// <summary>This lobby is used unless another is defined by game or JoinRandom. Room names are unique.</summary>
        Default = 0, 

        /// <summary>Keeps rooms available for matchmaking with JoinRandomRoom. For this randomized matchmaking, rooms need filter-properties. Room names are NOT unique.</summary>
        SqlLobby = 2,

        /// <summary>Keeps rooms "available for async randomized matchmaking". This is just like LobbyType.SqlLobby but independent from other features which use SqlLobby (for now). Room names are NOT unique.</summary>
        AsyncRandomLobby = 3

    }


    /// <summary>Group of players in a room. ReceiverGroup.Others is 0, so default value of any RaiseEvent-call can default to sending to others. .</summary>
    public enum ReceiverGroup : byte
    {
        /// <summary>Default value. Everyone else gets the message (besides sender).</summary>
        Others = 0,
        /// <summary>ALSO send to message to yourself ("to all").</summary>
        All = 1,
        /// <summary>Message goes to MasterClient only (note: as this changes over time, this is not "constant").</summary>
        MasterClient = 2
    }


    /// <summary>
    /// Describes a way to join a room (to use): Regular OpJoin or CreateRoom (if needed), join or rejoin.
    /// Search the web for "MMO Rejoin" to find a great blog post about why rejoin is useful... or play a game with rejoin after you rage-quit ;-).
    /// </summary>
    public enum JoinType
    {
        /// <summary>
        /// Unlike the byte enums above, this enum is int-sized. Its numbers do not line up with
        /// JoinMode, where 2 is JoinOrRejoin rather than a random join.
        /// </summary>
        CreateRoom = 0,
        JoinRoom = 1,
        JoinRandomRoom = 2,
        JoinOrCreateRoom = 3
    }
}
