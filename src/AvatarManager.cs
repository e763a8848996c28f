/*
 * Puts an avatar onto NGUI widgets. A name starting with "<fb>" is a Facebook avatar: the rest is
 * an ID, and its picture is downloaded into a cached Texture2D by a coroutine. Any other non-empty
 * name shows either an atlas sprite or a Unity Sprite built from a Unit, chosen by Type. A null,
 * empty or "empty" name gets the default picture. The static Instance is set in Awake and cleared
 * in OnDestroy.
 */
using UnityEngine;
using System;
using Lanes;
using ServiceMessages;
using System.Collections.Generic;

public class AvatarManager : MonoBehaviour
{

	public static AvatarManager Instance { get; private set; }

    private Lanes.Avatar avatarType = Lanes.Avatar.Circle;

	private const int              MaxAvatarsFB          = 20;
	/// <summary>
	/// Cache of downloaded pictures. Each texture carries its Facebook ID as its name, which is
	/// what GetPlayerFBPic searches by.
	/// </summary>
	private List<Texture2D>        avatarsFB             = new List<Texture2D>(MaxAvatarsFB);
	/// <summary>
	/// Prefix that marks an avatar name as a Facebook avatar; the text after it is the Facebook ID.
	/// </summary>
	private const string           FACEBOOK_AVATAR_ID    = "<fb>";
	private const int              FACEBOOK_TEXTURE_SIZE = 128;
	
	private static string           defaultPicture  = "Avatars/empty";
	// The profile picture service ({0}: the Facebook ID): a setting, pointed at this machine, where none answers.
	public static string            facebookPictureURL = "http://127.0.0.1:1/{0}/picture?type=large";

	public enum Type
	{
		sprite = 0,
		sprite2d,
	}

	void Awake() { Instance = this; }

	void OnDestroy() { Instance = null; }

	/// <summary>
	/// Takes the first UISprite, UITexture and UI2DSprite found on destine or its children. Any of
	/// them may be null, and the overload below skips null widgets.
	/// </summary>
	public void Show(GameObject destine, string avatarName, Type type = Type.sprite)
	{
		var sprite   = destine.GetComponentInChildren<UISprite>();
		var texture  = destine.GetComponentInChildren<UITexture>();
		var sprite2d = destine.GetComponentInChildren<UI2DSprite>();

		Show ( sprite, sprite2d, texture, avatarName, type );
	}

    public void Show(UISprite sprite, UI2DSprite sprite2d, UITexture texture, string avatarName, Type type = Type.sprite)
    {
		if ( IsFBAvatar ( avatarName ) )
		{
			if (sprite != null)
			{
				sprite.gameObject.SetActive ( false );
			}
			if (sprite2d != null)
			{
				sprite2d.gameObject.SetActive ( false );
			}
			if (texture != null)
			{
				texture.gameObject.SetActive ( true );

				string facebookID = GetFacebookID ( avatarName );
                // A name of exactly "<fb>" yields an empty ID and falls back to the default
                // picture. A texture not yet cached is returned at once, blank, and is filled in
                // when its download ends.
                Texture2D tex = !string.IsNullOrEmpty(facebookID) ? GetPlayerFBPic(facebookID) : Resources.Load<Texture2D>(defaultPicture);
				if ( tex != null )
				{
					texture.mainTexture = tex;
				}
			}
		}
		else
		{
			if (string.IsNullOrEmpty(avatarName) || avatarName == "empty")
            {
                SetDefaultAvatar(sprite, sprite2d, texture);
            }
			else
			{
				if (texture != null)
				{
					texture.gameObject.SetActive ( false );
				}
				// Type picks the widget. If the picked widget is null, the only change made is
				// hiding the texture.
				if ( sprite != null &&  type == Type.sprite )
				{
					// The atlas sprite name is the avatar name plus "_avatar"; for example
					// "knight" becomes "knight_avatar".
					string avatar  = avatarName + "_avatar";
					if (sprite2d != null)
					{
						sprite2d.gameObject.SetActive ( false );
					}
					sprite.gameObject.SetActive ( true );
					sprite.spriteName = avatar;
				}
				if ( sprite2d != null && type == Type.sprite2d )
				{
                    var sprite2dtex = GetNativeAvatar(avatarName, avatarType);
					if (sprite != null)
					{
						sprite.gameObject.SetActive ( false );
					}
					sprite2d.gameObject.SetActive ( true );
					sprite2d.sprite2D = sprite2dtex;
				}
			}
		}
    }

	bool IsFBAvatar ( string avatarName )
	{
		// For example, "<fb>12345" is true. "<fb" is false because it is shorter than the prefix,
		// and null is false.
		return
			avatarName != null &&
			avatarName.Length >= FACEBOOK_AVATAR_ID.Length &&
			avatarName.Substring( 0, FACEBOOK_AVATAR_ID.Length ) == FACEBOOK_AVATAR_ID;
	}

	string GetFacebookID ( string avatarName )
	{
		// For example, "<fb>12345" gives "12345". A name that is not a Facebook avatar gives an
		// empty string.
		return IsFBAvatar ( avatarName ) ? avatarName.Substring ( FACEBOOK_AVATAR_ID.Length ) : string.Empty ;
	}

	Texture2D GetPlayerFBPic ( string facebookID )
	{
		foreach ( Texture2D tex in avatarsFB )
		{
			if ( tex.name == facebookID )
			{
				return tex;
			}
		}

		// On a cache miss, a 128×128 texture named after the ID is created. It is returned before
		// its download finishes.
		Texture2D texture = new Texture2D( FACEBOOK_TEXTURE_SIZE, FACEBOOK_TEXTURE_SIZE );
		texture.name = facebookID;
		
		GetFBAvatar ( texture , facebookID );
		
		// When 20 textures are cached, the entry at index 19 (the one appended most recently) is
		// dropped before the new one is added, so the list never exceeds 20.
		if (avatarsFB.Count >= MaxAvatarsFB)
		{
			avatarsFB.RemoveAt ( MaxAvatarsFB-1 );
		}
		avatarsFB.Add ( texture );
		return texture;
	}

	void GetFBAvatar ( Texture2D texture, string facebookID )
	{
		StartCoroutine ( FetchFBPic ( texture , facebookID ) );
	}

	System.Collections.IEnumerator FetchFBPic ( Texture2D texture, string facebookId )
	{
		// Requests the large profile picture for this ID from the profile picture service.
		string url = string.Format ( facebookPictureURL, facebookId);
		WWW connection = new WWW ( url );

		// Yielding the WWW suspends the coroutine until the request finishes.
		yield return connection;

		// Check for connection errors
		if ( connection.error == null )
		{
			try
			{
				// Silently load the image onto the avatar texture
				connection.LoadImageIntoTexture(texture);
			}
			catch ( Exception e )
			{
				Debug.LogError( "FetchFBPic exception: " + e.ToString() );
				// Both failure paths write the default picture, re-encoded as PNG, into the
				// texture that was already handed out. That widget then shows the default instead
				// of a blank texture.
				texture.LoadImage(Resources.Load<Texture2D>(defaultPicture).EncodeToPNG());
			}
		}
		else
		{
			// Could not connect to Facebook servers to get this players avatar image :(
			// The user is not connected to the internet, the Facebook servers are down or the player just doesn't have an avatar set
			Debug.LogError ( "FetchFBPic connection error: " + connection.error );
			texture.LoadImage(Resources.Load<Texture2D>(defaultPicture).EncodeToPNG());
		}
	}

	void SetDefaultAvatar(UISprite sprite, UI2DSprite sprite2d, UITexture texture)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive ( false );
		}
		if (sprite2d != null)
		{
			sprite2d.gameObject.SetActive ( false );
		}
		if (texture != null)
		{
			texture.gameObject.SetActive ( true );
			texture.mainTexture = Resources.Load<Texture2D>(defaultPicture);
		}
    }
    
    static Sprite GetNativeAvatar(string avatarName, Lanes.Avatar avatarType)
    {
        var unit = new Unit {name = avatarName};
        return unit.GetAvatarS(avatarType);
	}
}
