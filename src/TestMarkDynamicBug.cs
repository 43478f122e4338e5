/*
 * Repeatedly toggles testObj between dynamic and not dynamic, both on an interval timer and on the
 * Q key. Meanwhile a sprite cycles from red to green and back every two seconds.
 */
using UnityEngine;
using System.Collections;

public class TestMarkDynamicBug : MonoBehaviour 
{
    public SplittableMesh testObj;

    public tk2dSprite sprite;

    public float interval = 0.1f;

	IEnumerator Start () 
    {
	    while (true)
        {
            if (interval > 0f)
            {
                yield return new WaitForSeconds(interval);
                testObj.MarkDynamic(!testObj.isDynamic);
            }

            // Yields one frame on every pass, so the loop never spins within a single frame, even
            // when interval is zero or less.
            yield return null;

            if (Input.GetKeyDown(KeyCode.Q) && Input.GetKeyDown(KeyCode.LeftShift))
            {
                testObj.MarkDynamic(!testObj.isDynamic);
            }
        }
	}
	
	void Update () 
    {
        sprite.color = Color.Lerp(Color.red, Color.green, Mathf.PingPong(Time.time, 1f));

        if (Input.GetKeyDown(KeyCode.Q))
        {
            testObj.MarkDynamic(!testObj.isDynamic);
        }
	}
}
