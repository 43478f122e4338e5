/*
 * Tests the saved player profile by creating fresh GameModel instances after Setup.Boot and
 * reading their state back. Completed levels, settings flags, bonus reveals and the unlock-all
 * cheat must survive that reload. WriteProfile puts hand-written JSON in the profile file to test
 * older or odd content. One test checks how planets link to each other, and the last merges a
 * cloud save on sign-in.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	static void WriteProfile(string json)
	{
		// The folder is created first, because File.WriteAllText throws when the directory does
		// not exist.
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(Path.Combine(Application.persistentDataPath, GameModel.PROFILE_FILENAME), json);
	}

	[Fact]
	public void CompletedLevelIsLoadedBackFromTheProfileFile()
	{
		Setup.Boot();
		LevelData first = Globals.instance.FirstLevel;
		// One model completes the first level. A second model must see it, with the farthest
		// unlocked level moved to the first level's first link.
		new GameModel().CompleteLevel(first.levelID);

		GameModel reloaded = new GameModel();
		Assert.True(reloaded.HasCompletedLevel(first.levelID));
		Assert.Equal(first.links[0], reloaded.FarthestUnlockedLevel());
	}

	[Fact]
	public void SettingsFlagsSurviveReload()
	{
		Setup.Boot();
		GameModel model = new GameModel();
		model.MuteMusic = true;
		model.EnableHaptics = false;
		// ForceSave writes the flags. MuteSFX was left alone and reads back false.
		model.ForceSave();

		GameModel reloaded = new GameModel();
		Assert.True(reloaded.MuteMusic);
		Assert.False(reloaded.MuteSFX);
		Assert.False(reloaded.EnableHaptics);
	}

	[Fact]
	public void FarthestUnlockedLevelNeverLandsOnABonusLevel()
	{
		Setup.Boot();
		GameModel model = new GameModel();
		LevelData first = Globals.instance.levelData[0];
		// With nothing completed, the farthest level is the first in levelData. Completing a bonus
		// level alongside it still leaves the farthest level on the first level's link.
		Assert.Equal(first.levelID, model.FarthestUnlockedLevel());

		PlanetData bonusPlanet = Globals.instance.planetData.First(p => p.type == PlanetData.PlanetType.Bonus);
		model.CompleteLevel(first.levelID);
		model.CompleteLevel(bonusPlanet.levelIDs[0]);
		Assert.Equal(first.links[0], model.FarthestUnlockedLevel());
	}

	[Fact]
	public void EachPlanetIsEnteredFromThePreviousPlanetsLastLevel()
	{
		EngineHost.Reset();
		Globals g = Globals.instance;
		// Planet 6's first level links back to planet 5's last level. For planets 1 to 6, the
		// previous planet's last level has exactly one link, the next planet's first level, and
		// planet 6's last level is the game's last.
		Assert.Equal(g.GetLastLevelOfPlanet(5).levelID, g.GetFirstLevelOfPlanet(6).backlinks[0]);
		for (int id = 1; id <= 6; id++) {
			Assert.Equal(new[] { g.GetFirstLevelOfPlanet(id).levelID }, g.GetLastLevelOfPlanet(id - 1).links);
		}
		Assert.Equal(g.GetLastLevelOfPlanet(6), g.LastLevel);
	}

	[Fact]
	public void BonusPlanetsStayLockedUntilTheLastLevelIsWonAndTheyAreRevealed()
	{
		Setup.Boot();
		LevelSelectBonusController bonus = new GameObject().AddComponent<LevelSelectBonusController>();
		// No unlock is needed before the last level is won. Winning it turns NeedsUnlock on.
		// Revealing bonus planets 101 to 104 and calling Init turns it off again.
		Assert.False(bonus.NeedsUnlock);

		GameModel.instance.CompleteLevel(Globals.instance.GetLastLevelID());
		Assert.True(bonus.NeedsUnlock);

		GameModel.instance.HasUnlockedBonusLevels = true;
		Assert.Equal(new[] { 101, 102, 103, 104 }, bonus.GetUnrevealedPlanets());
		foreach (int id in bonus.GetUnrevealedPlanets()) {
			GameModel.instance.MarkBonusPlanetRevealed(id);
		}

		GameModel.instance.Init();
		Assert.False(bonus.NeedsUnlock);
	}

	[Fact]
	public void UnlockAllLevelsCheatIsSaved()
	{
		Setup.Boot();
		// The cheat is saved, so a reloaded model has every level completed, planet 104 revealed,
		// and the last level as the farthest.
		CheatPlanet._UnlockAllLevels(true);

		GameModel reloaded = new GameModel();
		Assert.All(Globals.instance.levelData, ld => Assert.True(reloaded.HasCompletedLevel(ld.levelID)));
		Assert.True(reloaded.IsBonusPlanetRevealed(104));
		Assert.Equal(Globals.instance.GetLastLevelID(), reloaded.FarthestUnlockedLevel());
	}

	[Fact]
	public void MigrationGrantsTheLostLevelAndTheFinalBonusMoon()
	{
		Setup.Boot();
		// The profile lists only these two completed levels. Loading it must also grant Yi and
		// reveal planet 104.
		WriteProfile("{\"completed_levels\":{\"qu\":1,\"Cg\":1},\"revealed_planets\":{}}");

		GameModel model = new GameModel();
		Assert.True(model.HasCompletedLevel("Yi"));
		Assert.True(model.IsBonusPlanetRevealed(104));
	}

	[Fact]
	public void RevealIsSavedWhenTheStoredRevealListWasNotAnObject()
	{
		Setup.Boot();
		// revealed_planets is stored as a number rather than an object. Marking 101 must still be
		// saved and read back by a new model.
		WriteProfile("{\"revealed_planets\":5}");

		new GameModel().MarkBonusPlanetRevealed(101);
		Assert.True(new GameModel().IsBonusPlanetRevealed(101));
	}

	// A player who signed out in Settings uploads nothing; signing in again merges the cloud progress and saves
	// back to the cloud.
	[Fact]
	public void SignInMergesCloudProgressAndSavesBackToTheCloud()
	{
		Setup.Boot();
		string first = Globals.instance.FirstLevel.levelID;
		// The cloud copy holds W1 completed and the hwc flag, which is expected to load as
		// HasWatchedCredits. The merge count is kept to check that exactly one merge happens.
		NativeServices.cloudSave = System.Text.Encoding.UTF8.GetBytes("{\"completed_levels\":{\"W1\":1},\"hwc\":true}");
		int merges = CloudSaveUtil.numMerges;
		NativeServices.signedIn = true;
		try {
			// While signed out, completing the first level leaves the cloud copy without it.
			GameModel.instance.SignedOut = true;
			GameModel.instance.CompleteLevel(first);
			Assert.DoesNotContain(first, System.Text.Encoding.UTF8.GetString(NativeServices.cloudSave));
			SocialUtil.TitleLogin();
		} finally {
			// signedIn is reset in finally, so a failed assert cannot leave later tests signed in.
			NativeServices.signedIn = false;
		}

		Assert.Equal(merges + 1, CloudSaveUtil.numMerges);
		// After the merge, the reloaded profile and the cloud copy both hold the local level and
		// W1.
		GameModel reloaded = new GameModel();
		Assert.True(reloaded.HasCompletedLevel(first));
		Assert.True(reloaded.HasCompletedLevel("W1"));
		Assert.True(reloaded.HasWatchedCredits);
		string cloud = System.Text.Encoding.UTF8.GetString(NativeServices.cloudSave);
		Assert.Contains("W1", cloud);
		Assert.Contains(first, cloud);
	}
}
