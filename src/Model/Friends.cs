/*
 * Gathers string constants naming the actions for friend requests, friend lists, blocking,
 * searching, friend profiles and notifications. It also holds five private table names. The class
 * has no state or methods and only supplies these names.
 */
using Common;
using Messages;
using Lanes;
using ServiceMessages;

namespace Model
{
    /// <summary>
    /// Public const values are copied at compile time into every assembly that uses them, so a
    /// changed string takes effect there only after those assemblies are rebuilt.
    /// </summary>
    public class Friends
    {
        public const string IS_FRIEND = "FriendsIsFriend";

        // Actions to initiate a friend request
        public const string REQUEST = "FriendsRequest";
        /// <summary>
        /// Each constant ending in Answer pairs with the request of the same stem. IS_FRIEND and
        /// the three notification actions below have no such partner.
        /// </summary>
        public const string REQUEST_ANSWER = "FriendsRequestAnswer";

        // Actions for the receiver of a friend request
        public const string LIST_REQUESTS = "FriendsListRequests";
        public const string LIST_REQUESTS_ANSWER = "FriendsListRequestsAnswer";
        public const string CANCEL_REQUEST = "FriendsCancelRequest";
        public const string CANCEL_REQUEST_ANSWER = "FriendsCancelRequestAnswer";
        public const string ACCEPT_REQUEST = "FriendsAcceptRequest";
        public const string ACCEPT_REQUEST_ANSWER = "FriendsAcceptRequestAnswer";
        public const string DECLINE_REQUEST = "FriendsDeclineRequest";
        public const string DECLINE_REQUEST_ANSWER = "FriendsDeclineRequestAnswer";

        // Actions for accepted friends
        public const string LIST = "FriendsList";
        public const string LIST_ANSWER = "FriendsListAnswer";
        public const string BLOCK = "FriendsBlock";
        public const string BLOCK_ANSWER = "FriendsBlock";
        public const string LIST_BLOCKED = "FriendsListBlocked";
        public const string LIST_BLOCKED_ANSWER = "FriendsListBlockedAnswer";
        public const string UNFRIEND = "FriendsUnfriend";
        public const string UNFRIEND_ANSWER = "FriendsUnfriendAnswer";

        // Actions for searching friends
        public const string SEARCH = "FriendsSearch";
        public const string SEARCH_ANSWER = "FriendsSearchAnswer";
        public const string SEARCH_FACEBOOK = "FriendsSearchFacebook";
        public const string SEARCH_FACEBOOK_ANSWER = "FriendsSearchFacebookAnswer";
   
        // Read profile of a friend
        public const string PROFILE = "FriendsProfile";
        public const string PROFILE_ANSWER = "FriendsProfileAnswer";

        // Notify friends about current status
        public const string ONLINE_STATUS = "FriendsOnlineStatus";

        // Notify about new friend request
        public const string REQUEST_RECEIVED = "FriendsRequestReceived";

        // Notify about friends data change
        public const string REFRESH = "FriendsRefresh";

        /// <summary>
        /// These table names are private, so only code inside this class can refer to them. They
        /// cover pending requests, accepted friends, users, social-account mappings and friend
        /// codes.
        /// </summary>
        private const string REQUEST_TABLE_NAME = "FriendRequests";
        private const string FRIENDS_TABLE_NAME = "Friends";
        private const string USERS_TABLE_NAME = "Users";
        private const string USERS_SOCIAL_MAPPING_TABLE_NAME = "SocialUsers";
        private const string USERS_FRIEND_CODE_TABLE_NAME = "FriendCodes";
    }
}
