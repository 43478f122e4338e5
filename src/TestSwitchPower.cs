/*
 * Copies the two inspector flags onto the assigned switchable and powered objects every frame, and
 * once in Awake; a null target is skipped.
 */
using UnityEngine;

public class TestSwitchPower : MonoBehaviour {
	public Switchable switchable;
	public Powered powered;
	
	public bool switchValue;
	public bool powerValue;
	
	void Awake () {
		Update();
	}
	
	void Update () {
		if (switchable != null) switchable.IsActive = switchValue;
		if (powered != null) powered.IsPowered = powerValue;
	}
}
