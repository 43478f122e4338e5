/*
 * Splits the world between start and end after two seconds, waits one more second, and then loops
 * forever: each pass tweens a shift of the current split by shiftAmount, alternating sign, and
 * waits the tween's duration.
 */
using UnityEngine;
using System.Collections;

public class TestShiftingPerformance : MonoBehaviour {
	public SuperSimpleTweenSettings tween;
	public Transform start;
	public Transform end;
	
	public float shiftAmount = 1;
	
	IEnumerator Start() {
		yield return new WaitForSeconds(2);
		SplitManager splitManager = GameController.instance.splitManager;
		
		splitManager.Split(start.position, end.position);
		yield return new WaitForSeconds(1);

		bool flipper = true;
		
		while (true) {
			
			GameController.instance.splitManager.input.ShiftTween(splitManager.CurrentSplit, true, tween.duration, tween.easeType, shiftAmount * (flipper ? 1 : -1), 0f, true, GoUpdateType.FixedUpdate);
			yield return new WaitForSeconds(tween.duration);
			flipper = !flipper;
		}
		
	}
}
