using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestXFormTween : MonoBehaviour 
{
    public List<Transform> targets;//the destination of the tween

    public Transform marker;//the thing that moves (or uses go api)

    public SuperSimpleTweenSettings config;

	// Use this for initialization
	IEnumerator Start () 
    {
        while (true)
        {
            foreach (var target in targets)
            {
                Go.to(
                    marker, config.duration,
                    config.Config.position(target)
                    );

                // Waits half a second past the tween so each move finishes before the next one
                // starts.
                yield return new WaitForSeconds(config.duration + 0.5f);
            }

            yield return 0;
        }
	}
}
