/*
 * Holds demo input checks: step one is the first debug key or four touches, step two is no touches
 * or the second debug key. RunCheck resets game data, stops music and loads the Title scene only
 * when every stored touch time is within two seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class DemoUtil : MonoBehaviour {
	bool isTouchingNone;
	bool isTouchingAll;
	/// <summary>
	/// The -100 start times are always over two seconds old, so RunCheck returns early until each
	/// entry holds a recent time.
	/// </summary>
	List<float> touchAllTimes = new List<float>() { -100f, -100f, -100f };
	List<float> touchNoneTimes = new List<float>() { -100f, -100f, -100f };

	public static bool useFollowHand = false;
	public bool StepOneEngaged {
		get {
			return Input.GetKeyDown(debugKeyOne) || Input.touchCount == 4;
		}
	}

	public bool StepTwoEngaged {
		get {
			return Input.touchCount == 0 || Input.GetKeyDown(debugKeyTwo);
		}
	}

	KeyCode debugKeyOne = KeyCode.BackQuote;
	KeyCode debugKeyTwo = KeyCode.Alpha1;

	void Start() {
		// The component switches itself off at Start, so Update does not run unless it is
		// re-enabled.
		enabled = false;
	}

	void Update() {
	}

	void RunCheck() {
		float time = Time.time;
		foreach (float t in touchAllTimes) {
			if (time-t > 2f) {
				return;
			}
		}
		foreach (float t in touchNoneTimes) {
			if (time-t > 2f) {
				return;
			}
		}

		GameModel.instance.ResetData();
		TatMusic.Instance.StopAllImmediately();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
	}
}
