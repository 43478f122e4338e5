using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using MiniJSON;

/// <summary>
/// One JSON document per player, kept in a file under Application.persistentDataPath. Every save
/// is also handed to the cloud save.
/// </summary>
public class UserProfile
{
	public static Func< Dictionary< string, object >, bool > MigrationHandler;

	public JsonObject data;

	private string filename;

	public UserProfile( string filename )
	{
		this.filename = filename;
	}

	string FilePath {
		get { return Path.Combine( Application.persistentDataPath, filename ); }
	}

	/// <summary>
	/// A missing or unreadable file gives an empty profile. The migration runs before the data is used.
	/// </summary>
	public void Load()
	{
		Dictionary< string, object > dict = null;
		if ( File.Exists( FilePath ) ) {
			dict = Json.Deserialize( File.ReadAllText( FilePath ) ) as Dictionary< string, object >;
		}
		if ( dict == null ) {
			dict = new Dictionary< string, object >();
		}

		if ( MigrationHandler != null ) {
			MigrationHandler( dict );
		}
		data = new JsonObject( dict );
	}

	public void Save()
	{
		string json = Json.Serialize( data.dictionary );
		Directory.CreateDirectory( Application.persistentDataPath );
		File.WriteAllText( FilePath, json );
		CloudSaveUtil.OnSave( json, Encoding.UTF8.GetBytes( json ) );
	}
}
