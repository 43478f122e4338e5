/*
 * Collects per-level play statistics in static fields and sends them through Analytics.gua when a
 * level is left. StartLevel must come first: it sets active, the level label and the per-attempt
 * counters. OnFriendlyCritterDeath, OnSplit and OnWinLevel then accumulate during the attempt, and
 * OnExitLevel reports unless the attempt was a replay. Starting the same LevelData again counts as
 * a retry. Starting a different level resets the retry count, the level start time and the death
 * table.
 */
using UnityEngine;
using System.Collections.Generic;

// Responsible for tracking analytics
public class AnalyticsTracker {
	static bool LOG = false;

	static float levelStartTime;	
	static float startTime;
	
	static bool isReplay;

	static int numRetries;
	static int numSplits;
	static int maxConcurrentSplits;
	
	static bool didWin;

	static string levelLabel;

	static LevelData currentLevelData;

	static bool critterHasDied;
	
	static bool active;

	/// <summary>
	/// Per death type, counts attempts in which a friendly critter died, at most one per attempt.
	/// It is null until the first StartLevel creates it.
	/// </summary>
	static Dictionary<WalkyDude.DeathType, int> deathTable;

	public static void StartLevel(LevelData levelData, bool _isReplay) {
		startTime = Time.realtimeSinceStartup;

		active = true;
		
		// Reference comparison: passing the same LevelData again keeps levelStartTime and
		// deathTable and adds one retry.
		if (levelData != currentLevelData) {
			if (LOG) Debug.Log(string.Format("AnalyticsTracker - Start New Level {0} {1} {2} {3}", levelData.sceneName, levelData.index, _isReplay ? "(Replay)" : "(Not Replay)", string.Empty));

			levelStartTime = startTime;

			numRetries = 0;

			deathTable = new Dictionary<WalkyDude.DeathType, int>();
		} else {
			numRetries += 1;
		}

		currentLevelData = levelData;

		isReplay = _isReplay;
		
		ResetStats();
		
		string levelNumberLabel = null;
		// Example: bonusIndex 2 in scene "Forest" gives "Level_B2_Forest"; bonusIndex -1 with
		// index 5 gives "Level_5_Forest".
		if (currentLevelData.bonusIndex >= 0) {
			levelNumberLabel = "B" + currentLevelData.bonusIndex;
		} else {
			levelNumberLabel = "" + currentLevelData.index;
		}
		
		levelLabel = "Level_" + levelNumberLabel + "_" + currentLevelData.sceneName;
	}

	static void ResetStats() {
		critterHasDied = false;
		
		didWin = false;
		numSplits = 0;
		maxConcurrentSplits = 0;
	}

	public static void OnFriendlyCritterDeath(WalkyDude.DeathType type) {
		if (!active) {
			return;
		}
		// Only the first death of an attempt is recorded; StartLevel's ResetStats clears the flag
		// for the next attempt.
		if (!critterHasDied) {
			if (LOG) Debug.Log("friendly critter died: " + type);

			if (deathTable.ContainsKey(type)) {
				deathTable[type] = deathTable[type] + 1;
			} else {
				deathTable[type] = 1;
			}
			critterHasDied = true;
		}
	}

	public static void OnSplit(int concurrentSplits) {
		maxConcurrentSplits = Mathf.Max(concurrentSplits, maxConcurrentSplits);
		numSplits += 1;
	}

	public static void OnWinLevel() {
		didWin = true;
	}

	public static void OnExitLevel() {
		if (!active) {
			return;
		}
		if (isReplay) {
			if (LOG) Debug.Log("Level was replayed, no analytics will be recorded.");
			return;
		}
		
		string category;
	
		// winTime runs from the start of the latest attempt, totalTime from the first attempt at
		// this level.
		float winTime = Time.realtimeSinceStartup - startTime;
		float totalTime = Time.realtimeSinceStartup - levelStartTime;

		if (didWin) {
			category = "LevelProgress";
		} else {
			category = "LevelAbort";
			// Forgetting the level after an abort makes the next StartLevel treat even the same
			// level as new, so retries restart at zero.
			currentLevelData = null;
		}
		
		if (LOG) Debug.Log(string.Format("Category: {3} Level: {4} Time: {0:0.00}  TotalTIme: {1:0.00}  RetryCount: {2}", winTime, totalTime, numRetries, category, levelLabel));
		
		if (Analytics.gua != null) {
			Analytics.gua.sendEventHit(category, levelLabel, null, -1);
			Analytics.gua.sendUserTimingHit(levelLabel, "WinTime", Mathf.RoundToInt(winTime * 1000), levelLabel);
			Analytics.gua.sendUserTimingHit(levelLabel, "TotalTime", Mathf.RoundToInt(totalTime * 1000), levelLabel);
			// Counts travel in the millisecond timing field scaled by 1000, so 3 retries is sent
			// as 3000.
			Analytics.gua.sendUserTimingHit(levelLabel, "RetryCount", numRetries * 1000, levelLabel);

			Analytics.gua.sendUserTimingHit(levelLabel, "NumSplits", numSplits * 1000, levelLabel);
			Analytics.gua.sendUserTimingHit(levelLabel, "MaxConcurrentSplits", maxConcurrentSplits * 1000, levelLabel);

			SubmitDeathStats(WalkyDude.DeathType.Squished);
			SubmitDeathStats(WalkyDude.DeathType.InTerrain);
		}

		// Reached only for non-replay exits; a replay exit returns earlier and leaves active set.
		active = false;
	}

	static void SubmitDeathStats(WalkyDude.DeathType type) {
		int count = 0;
		if (deathTable.ContainsKey(type)) {
			count = deathTable[type];
		}
		// Sends average deaths per attempt times 1000: 2 deaths with numRetries 3 (four attempts)
		// gives 0.5, sent as 500.
		Analytics.gua.sendUserTimingHit(levelLabel, "Death_" + type.ToString(), Mathf.RoundToInt(count / (float)(numRetries + 1) * 1000), levelLabel);
	}

	public static void OnError(string errorType, bool isFatal=false) {
		if (Analytics.gua == null) {
			return;
		}

		Analytics.gua.sendExceptionHit(errorType, isFatal);
	}

	public static void OnUseHint(int hintNumber) {
		if (Analytics.gua == null) {
			return;
		}
		// hintNumber is zero-based: hint 0 is sent as "LevelHint_1" under the current level label.
		Analytics.gua.sendEventHit(levelLabel, "LevelHint_" + (hintNumber + 1), null, -1);
	}

	public static void OnStartEndCredits() {
		if (Analytics.gua == null) {
			return;
		}
		Analytics.gua.sendEventHit("Credits", "StartEndCredits", null, -1);
	}

	public static void OnFinishEndCredits(bool didManualCuts) {
		if (Analytics.gua == null) {
			return;
		}
		if (didManualCuts) {
			Analytics.gua.sendEventHit("Credits", "MadeCreditsCuts", null, -1);	
		}
		Analytics.gua.sendEventHit("Credits", "FinishEndCredits", null, -1);	
	}
}
