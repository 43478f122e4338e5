/*
 * Connects two level markers once at start. Then, every frame, it copies the inspector sliders
 * into each marker's open value and the link's progress, and redraws the link line.
 */
using UnityEngine;

public class TestLevelNodes : MonoBehaviour
{
    public LevelMarker markerOne;
    public LevelMarker markerTwo;
    public LevelMarkerConnector link;

    [Range(0f, 1f)]
		public float linkProgress;
    [Range(0f, 1f)]
		public float oneOpenValue;
    [Range(0f, 1f)]
		public float twoOpenValue;

	// Use this for initialization
	void Start () 
    {
        link.BuildConnection(markerOne, markerTwo);
	}

	// Update is called once per frame
	void Update () 
    {
        markerOne.visuals.OpenValue = oneOpenValue;
        markerTwo.visuals.OpenValue = twoOpenValue;
        link.Progress = linkProgress;
        link.UpdateLine();
	}
}
