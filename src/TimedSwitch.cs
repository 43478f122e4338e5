/*
 * Optionally waits for the level to start and an extra delay, then cycles forever through applying
 * onAction to every target after onDelay and offAction after offDelay.
 */
using UnityEngine;
using System.Collections;

public class TimedSwitch : MonoBehaviour {
	
	public Switchable[] targetSwitches;
	
	public float levelStartDelay;
	
	public bool waitForLevelStart = true;
	public float onDelay = 1;
	public float offDelay = 1;
	
	public SwitchArea.ActionType onAction = SwitchArea.ActionType.SwitchOn;
	public SwitchArea.ActionType offAction = SwitchArea.ActionType.SwitchOff;

	
	IEnumerator Start() {
		if (waitForLevelStart) {
			while (!GameController.instance.HasLevelStarted) yield return null;
		}
		if (levelStartDelay > 0) yield return new WaitForSeconds(levelStartDelay);
		
		
		while (true) {
			
			// With onDelay 1 and offDelay 2, targets switch on at 1s, off at 3s, on at 4s, and so
			// on.
			yield return new WaitForSeconds(onDelay);
			
			Switch(true);
			
			yield return new WaitForSeconds(offDelay);
			
			Switch(false);
			
		}
		
		
	}
	
	/// <summary>
	/// Can also be called directly; val selects which action is sent to each target.
	/// </summary>
	public void Switch(bool val) {
		for (int i = 0; i < targetSwitches.Length; i++) {
			Switchable s = targetSwitches[i];
			
			SwitchArea.TriggerAction(s, val ? onAction : offAction);
		}
		
	}
	
}
