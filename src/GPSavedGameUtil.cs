using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Play Games saved game: one cloud slot holding the profile JSON and a cover image.
/// </summary>
public static class GPSavedGameUtil
{
	public static Texture2D saveTexture;

	public static void SetSaveTexture( Texture2D tex )
	{
		saveTexture = tex;
	}

	/// <summary>
	/// Uploads only while signed in and the player hasn't chosen to sign out in Settings.
	/// </summary>
	public static void Save( byte[] data )
	{
		if ( !NativeServices.signedIn || GameModel.instance.SignedOut ) {
			return;
		}
		NativeServices.cloudSave = data;
		NativeServices.cloudSaveCover = saveTexture;
	}

	/// <summary>
	/// After sign-in: cloud progress is added to the local profile (local values win), which is then
	/// saved back to both.
	/// </summary>
	public static void LoadAndMerge()
	{
		if ( !NativeServices.signedIn || NativeServices.cloudSave == null ) {
			return;
		}
		Dictionary< string, object > cloud = Json.Deserialize( Encoding.UTF8.GetString( NativeServices.cloudSave ) ) as Dictionary< string, object >;
		if ( cloud == null ) {
			return;
		}
		Merge( GameModel.instance.UserProfile.data.dictionary, cloud );
		GameModel.instance.ForceSave();
		CloudSaveUtil.OnMergeSuccess();
	}

	static void Merge( Dictionary< string, object > local, Dictionary< string, object > cloud )
	{
		foreach ( KeyValuePair< string, object > kv in cloud ) {
			if ( !local.ContainsKey( kv.Key ) ) {
				local[ kv.Key ] = kv.Value;
			} else if ( local[ kv.Key ] is Dictionary< string, object > l && kv.Value is Dictionary< string, object > c ) {
				Merge( l, c );
			}
		}
	}
}
