/*
 * Holds one ID and checks it against Content.BannedIDs. The key looked up is the getMd5Hash result
 * of the stored value, not the value itself.
 */
using UnityEngine;

using Lanes;
using InGame.Utils;

public static class BannedID
{
	private static string bannedID;
	
	public static string id
	{
		get
		{
			return bannedID.getMd5Hash();
		}
		set
		{
			bannedID = value;
		}
	}
	
	public static bool isBanned()
	{
		if ( Content.BannedIDs.ContainsKey( id ) )
		{
			Debug.Log ( "Banned ID: " + id + " is in the BANNED list!" );
			return true;
		}
		
		Debug.Log ( "Banned ID: " + id + " doesnt exist in the BANNED list!" );
		return false;
	}
}
