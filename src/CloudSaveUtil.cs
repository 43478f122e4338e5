/*
 * Passes saved-game bytes to GPSavedGameUtil and counts successful cloud merges. Only the first
 * merge makes an open level select screen reinitialize from the cloud.
 */
using UnityEngine;

public class CloudSaveUtil {
	public static float lastMergeTime = -1f;
	public static int numMerges = 0;

  public static void Init() {
   
  }

	public static void OnSave(string data, byte[] bytes) {
		GPSavedGameUtil.Save(bytes);
	}

	public static void OnMergeSuccess() {
		lastMergeTime = Time.realtimeSinceStartup;
		numMerges++;
		if (LevelSelectController.instance != null) {
			if (numMerges == 1) {
				LevelSelectController.instance.ReinitializeFromCloud();
			}
		}
	}
}
