using UnityEngine;

// Debug entry: when the LevelSelect scene is opened directly, plays the chosen entry sequence.
public class LevelSelectSequenceTest : MonoBehaviour {
	public LevelSelectController.EntrySequenceType sequenceType;
	public string sequenceTarget;

	void Awake () {
		if(LevelSelectController.allowTest && sequenceType != LevelSelectController.EntrySequenceType.None)
			LevelSelectController.ConfigureLoad(sequenceType, sequenceTarget);
	}
}
