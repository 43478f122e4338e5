// Stand-in for platform plug-ins not rebuilt here: Taptic haptics, the analytics helper and its client, and the Twitch IRC client.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TapticPlugin
{
	public enum ImpactFeedback { Light, Medium, Heavy }
	public enum NotificationFeedback { Success, Warning, Error }

	public static class TapticManager
	{
		/// <summary>
		/// Both calls do nothing in this stub, whereas the plug-in plays haptic feedback on the
		/// device.
		/// </summary>
		public static void Impact(ImpactFeedback feedback) { }
		public static void Notification(NotificationFeedback feedback) { }
	}
}

public class GoogleUniversalAnalytics
{
	public readonly List<string> hits = new List<string>();

	/// <summary>
	/// These hits are only kept in the list here and never sent to Google Analytics.
	/// </summary>
	public void sendEventHit(string category, string action, string label, int value = -1) { hits.Add("event|" + category + "|" + action + "|" + label + "|" + value); }
	public void sendUserTimingHit(string category, string variable, int milliseconds, string label) { hits.Add("timing|" + category + "|" + variable + "|" + milliseconds + "|" + label); }
	public void sendExceptionHit(string description, bool isFatal) { hits.Add("exception|" + description + "|" + isFatal); }
}

public static class Analytics
{
	public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
	public static void changeScreen(string screenName)
	{
		gua.hits.Add("screen|" + screenName);
	}
}

public class TwitchIRC : MonoBehaviour
{
	public event Action<string, string> OnReceiveMessage;
	public readonly List<string> sentCommands = new List<string>();
	public void SendCommand(string command) { sentCommands.Add(command); }

	public void HostReceive(string name, string message) { OnReceiveMessage?.Invoke(name, message); }
}
