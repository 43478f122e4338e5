// Stand-in for the device, store and sign-in services behind the game's platform wrappers: a desktop with this machine's cores and memory, a 1920x1080 display and window, a mouse cursor, no haptics engine, no screen recorder, nobody signed in, an empty cloud save slot, a review prompt that does nothing.
using System;
using UnityEngine;

public static class NativeServices
{
	public static bool isDesktop = true;
	public static bool isIOS = false;
	public static readonly int processorCount = Environment.ProcessorCount;
	public static readonly int systemMemoryMB = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

	public static int displayWidth = 1920, displayHeight = 1080;
	public static int windowWidth = 1920, windowHeight = 1080;
	public static bool fullscreen = true;
	public static bool cursorVisible = true;

	public static bool hapticsSupported = false;
	public static bool recorderAvailable = false;
	public static bool signedIn = false;
	public static byte[] cloudSave;
	public static Texture2D cloudSaveCover;

	public static void SetWindow(int width, int height, bool full) { windowWidth = width; windowHeight = height; fullscreen = full; }
	public static void StartRecording() { }
	public static void StopRecording(bool keep) { }
	public static void PreviewRecording() { }
	public static void SignIn(Action<bool> done) { done(signedIn); }
	public static void RequestReview() { }
}
