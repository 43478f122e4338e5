using System.Collections.Generic;
using UnityEngine;

// A level node on the map: its status comes from GameModel progress through LevelSelectController.
public class LevelMarker : MonoBehaviour {
	public enum Status { Hidden, Locked, Unlocked, Completed }

	public string levelID;
	public LevelSelectPlanet planet;
	public LevelMarkerVisuals visuals;
	public List<LevelMarker> links = new List<LevelMarker>();
	public bool alwaysUnlocked;
	[System.NonSerialized] public Status status;

	Dictionary<LevelMarker, LevelMarkerConnector> connectors = new Dictionary<LevelMarker, LevelMarkerConnector>();

	public string LevelID {
		get { return levelID; }
	}

	public bool IsCompleted {
		get { return GameModel.instance.HasCompletedLevel(levelID); }
	}

	void Start () {
		foreach(var link in links)
			GetConnectorForLink(link);
	}

	// Built on first request, so the controller's start sequence can ask before this Start runs.
	public LevelMarkerConnector GetConnectorForLink (LevelMarker link) {
		LevelMarkerConnector connector;
		if(!connectors.TryGetValue(link, out connector)) {
			connector = connectors[link] = LevelSelectController.instance.MakeLink(this, link);
			connector.Progress = LinkProgress;
		}
		return connector;
	}

	// The links out of a completed level are drawn; all others wait for it.
	float LinkProgress {
		get { return status == Status.Completed ? 1f : 0f; }
	}

	public void SetStatus (Status status, float duration, GoEaseType ease) {
		this.status = status;
		visuals.SetStatus(status, duration, ease);
		foreach(var connector in connectors.Values)
			connector.Progress = LinkProgress;
	}

	// Tap message from the marker's UI item.
	void OnClick () {
		var controller = LevelSelectController.instance;
		if(controller.inputSystem.preventClick || status < Status.Unlocked)
			return;
		controller.PlayLevel(this);
	}
}
