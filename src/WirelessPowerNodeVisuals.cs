/*
 * Shows an electric arc across a wireless power node while it has power, sweeping it repeatedly
 * from a start height and width to an end height and width.
 */
using UnityEngine;

public class WirelessPowerNodeVisuals : MonoBehaviour {
    public PowerWirelessConnection wirelessNode;
    public float z;

    private Transform xform;
    private ElectricityArcVisuals arcVisuals;

    public float speed = 1f;
    public float startY = 1f;
    public float endY = 1f;
    public float baseWidth = 0.5f;
    public float topWidth = 0.25f;

	// Use this for initialization
	void Start () {
        xform = transform;
        arcVisuals = ElectricityArcVisuals.CreateArc(transform, false);
        arcVisuals.anchorMode = true;
        arcVisuals.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
        if (wirelessNode.hasPower) {
            arcVisuals.gameObject.SetActive(true);
        }
        else {
            arcVisuals.gameObject.SetActive(false);
            return;
        }

        // A sawtooth from 0 to 1 every speed seconds: with speed 2 at time 5, t is 0.5, so the
        // height and half-width sit halfway between their ends.
        float t = (Time.time % speed) / speed;
        float y = Mathf.Lerp(startY, endY, t);
        float halfWidth = Mathf.Lerp(baseWidth, topWidth, t);
        Vector3 anchor = xform.TransformPoint(new Vector3(-halfWidth, y, z));
        Vector3 target = xform.TransformPoint(new Vector3(halfWidth, y, z));
        arcVisuals.anchorPoint = anchor;
        arcVisuals.targetPoint = target;
	}
}
