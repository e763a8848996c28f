/*
 * Keeps a static instance of this component, set in Awake and cleared in OnDestroy, along with a
 * MateId field.
 */
using ExitGames.Client.Photon;
using Messages;
using ServiceMessages;
using UnityEngine;
using ChallengeAVP2;

using MemberInfo = ExitGames.Client.Photon.Lite.MemberInfo;

namespace WarLobby
{
    public class TeamMateFinderClient : MonoBehaviour
    {
        public static TeamMateFinderClient instance;
        /// <summary>
        /// Public and set from outside; nothing in this class reads it.
        /// </summary>
        public string MateId;
        
        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            instance = null;
        }

        public void Connect()
        {
        }

        public void Cancel()
        {
        }

    }
}
