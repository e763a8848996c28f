/*
 * Defines string message names for the challenge flow: broadcasts and their cancellation, direct
 * requests with cancel, accept, reject and ready outcomes, room assignment, availability states
 * and request notifications. Every value starts with "Challenge", and several names have a
 * matching Answer name.
 */
namespace Model
{
    class Challenge
    {
        public const string BROADCAST        = "ChallengeBroadcast";
        public const string BROADCAST_ANSWER = "ChallengeBroadcastAnswer";
        
        public const string BROADCAST_CANCEL        = "ChallengeBroadcastCancel";
        public const string BROADCAST_CANCEL_ANSWER = "ChallengeBroadcastCancelAnswer";
        
        /// <summary>
        /// Of the direct request names, only the request itself has an Answer name; cancel,
        /// accepted, rejected, ready and room assignment have none.
        /// </summary>
        public const string REQUEST          = "ChallengeRequest";
        public const string REQUEST_ANSWER   = "ChallengeRequestAnswer";
        public const string REQUEST_CANCEL   = "ChallengeRequestCancel";
        public const string REQUEST_ACCEPTED = "ChallengeRequestAccepted";
        public const string REQUEST_REJECTED = "ChallengeRequestRejected";
        public const string REQUEST_READY    = "ChallengeRequestReady";
        public const string ASSIGN_ROOM      = "ChallengeAssignRoom";
        
        public const string BROADCAST_AVAILABLE = "ChallengeBroadcastAvailable";
        public const string BROADCAST_BUSY      = "ChallengeBroadcastBusy";
        
        public const string AVAILABLE = "ChallengeAvailable";
        public const string BUSY      = "ChallengeBusy";
        
        public const string REQUEST_NOTIFICATION = "ChallengeRequestNotification";
        public const string REQUEST_NOTIFICATION_ANSWER = "ChallengeRequestNotificationAnswer";
    }
}
