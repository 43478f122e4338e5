using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// UI language and its string table, a JSON object of key to text at Resources "Localization/&lt;language&gt;".
/// </summary>
public static class LocalizationManager
{
	static Dictionary< string, object > strings;

	public static SystemLanguage CurrentLanguage {
		get { return Application.systemLanguage; }
	}

	public static string Get( string key )
	{
		if ( strings == null ) {
			TextAsset table = Resources.Load( "Localization/" + CurrentLanguage ) as TextAsset;
			strings = ( table != null ? Json.Deserialize( table.text ) as Dictionary< string, object > : null ) ?? new Dictionary< string, object >();
		}
		object text;
		return strings.TryGetValue( key, out text ) && text is string ? (string)text : key;
	}
}
