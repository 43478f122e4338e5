/*
 * Calls DynamicResplit on splittableMesh every frequency seconds, or every frame when frequency is
 * zero or less; for example, 0.5 gives about two rebuilds per second.
 */
using UnityEngine;

public class TestStaticRebuilder : MonoBehaviour
{
    public SplittableMesh splittableMesh;

    public float frequency;

    float nextUpdate;

	void Start () 
    {
        nextUpdate = frequency;
	}
	
	void Update () 
    {
        nextUpdate -= Time.deltaTime;
	    if (nextUpdate < 0f || frequency <= 0f)
        {
            splittableMesh.DynamicResplit();
            nextUpdate = frequency;
        }
	}
}
