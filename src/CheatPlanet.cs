/*
 * Debug actions on saved progress. One calls CompleteLevel for each entry in the global level
 * list, marks bonus planets revealed, and reloads the level select if it is open. The other resets
 * saved data and loads the title scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CheatPlanet : MonoBehaviour
{
	public static void _UnlockAllLevels(bool includeBonus = true)
	{
		foreach (LevelData data in Globals.instance.levelData) {
			GameModel.instance.CompleteLevel(data.levelID, true);
			if (data.type == LevelData.LevelType.Bonus) {
				GameModel.instance.MarkBonusPlanetRevealed(data.planetID, false);	
			}
		}

		if (LevelSelectController.instance != null) {
			LevelSelectController.LoadAndShowLevel(Globals.instance.levelData[0].levelID, false);
		}
	}
	
	public void UnlockAllLevels() {
		_UnlockAllLevels();
	}
	
	public void ClearProgress()
	{
		GameModel.instance.ResetData();
		SceneManager.LoadScene(Scenes.TITLE);
	}
}
