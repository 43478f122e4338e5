/*
 * Once Init runs, reads the cloud build manifest from Resources and keeps its build number and
 * Unity and Xcode versions in static strings for DebugString.
 */
using System;
using UnityEngine;
using MiniJSON;

public class CloudBuildData {
	public static string buildVersion = string.Empty;
	public static string unityVersion = string.Empty;
	public static string xcodeVersion = string.Empty;

	public static bool available = false;

	public static string DebugString {
		get {
			if (!available) {
				return "???";
			}
			return string.Format("Version={0}  Build={1}  Unity={2}  XCode={3})", "1.3", buildVersion, unityVersion, xcodeVersion);
		}
	}

	public static void Init() {
		TextAsset cloudBuildManifest = Resources.Load("UnityCloudBuildManifest.json") as TextAsset;
		if (cloudBuildManifest != null) {
			// Any exception while parsing is swallowed; if the parse itself fails, available stays
			// false and DebugString returns "???".
			try {
				JsonObject json = JsonObject.FromJSON(cloudBuildManifest.text);

				available = true;
				// Keys missing from the manifest read as "N/A".
				buildVersion = json.GetString("buildNumber", "N/A");
				unityVersion = json.GetString("unityVersion", "N/A");
				xcodeVersion = json.GetString("xcodeVersion", "N/A");

			} catch (Exception) {
			// ok, whatever.
			}
		}
	}
}
