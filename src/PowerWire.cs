/*
 * Relays power along a rope from a source component to a receiver, tracking a travelling pulse as
 * powerStart..powerEnd on a 0 to 1 scale along the rope. When the source turns on, both ends reset
 * to 0 and powerEnd advances at transmissionSpeed. When the source turns off, powerStart chases it
 * at transmissionSpeedDecay. The receiver is powered only while powerEnd has reached 1 and
 * powerStart is still below 1. Without a source, poweredByDefault is used instead, and upstream
 * SetPower overwrites it when requireSource is false.
 */
using UnityEngine;

// defines a powered path between two receivers.
// wire connects source object to receiver object.
[RequireComponent(typeof(Rope))]
public class PowerWire : MonoBehaviour, IPowerSource, IPowerReceiver {

    public GameObject source;
    public GameObject receiver;
    public Rope rope;
    IPowerSource powerSource;
    IPowerReceiver powerReceiver;

    public float powerStart;
    public float powerEnd;

	public bool debugLog;
    bool isPowered;

    TatInstance audioLoop;

    [Tooltip("bigger number = faster")]
    public float transmissionSpeed = 10;
    public float transmissionSpeedDecay = 5;
    public bool poweredByDefault = true;

    [Tooltip("If a wire has no 'source' it can receive power from an indirect source pointing at it.")]
    public bool requireSource = true;

	void Start() {
	    if (source != null) {
		    powerSource = source.GetComponent<IPowerSource>();
		    if (powerSource != null) {
                if (debugLog) {
                    Debug.Log("PowerWire Has Source:" + powerSource, source);
                }
            }
        }
	    if (receiver != null) {
		    powerReceiver = receiver.GetComponent<IPowerReceiver>();
		    if (powerReceiver != null) {
                if (debugLog) {
                    Debug.Log("PowerWire Has Receiver:" + powerReceiver, receiver);
                }
            }
        }
        // Starting powered fills the whole span at once, so the receiver gets power on the first
        // Update without waiting for a pulse.
        if (SourceHasPower()) {
            powerStart = 0;
            powerEnd = 1;
            isPowered = true;
        } else {
            powerStart = 1;
            powerEnd = 1;
            isPowered = false;
        }
        if (debugLog) {
            Debug.Log("PowerWire Start  isPowered=" + isPowered + "   started powered=" + SourceHasPower() + "   source:" + powerSource + "   receiver:" + powerReceiver);
        }
	}

	public bool HasPower() {
		// powerStart at 1 means the wire has fully drained.
		return powerEnd >= 1 && powerStart < 1;
	}

    public void SetPower(bool val) {
        if (!requireSource) {
            poweredByDefault = val;
        }
    }

    bool SourceHasPower() {
        if (powerSource != null) {
            return powerSource.HasPower();
        } else {
            return poweredByDefault;
        }
    }

	public bool SegmentHasPower(int segIndex) {
		// With numSegments 10, segment 5 has prog 0.5 and is lit while powerStart ≤ 0.5 ≤
		// powerEnd.
		float prog = (float) segIndex / (float) rope.numSegments;
		return (prog >= powerStart && prog <= powerEnd && powerStart < 1);
	}

	void Update() {
        bool wasPowered = isPowered;
		isPowered = SourceHasPower();

        // enabled
        if (isPowered && !wasPowered) {
            if (rope != null) {
                audioLoop = AudioLibrary.sfxPoint(AudioLibrary.instance.buttonEngageLoop, rope.xform, -1);
            }
        }
        // disabled
        else if (!isPowered && wasPowered) {
            if (audioLoop != null) {
                audioLoop.Stop(Globals.instance.rtpcFadeoutDefault, false);
                audioLoop = null;
            }
        }
		// Resetting both ends to 0 restarts the pulse from the source end.
		if (isPowered != wasPowered && isPowered) {
				powerEnd = 0;
				powerStart = 0;
			}

		if (!isPowered) {
				// With decay 5, the drain reaches the far end in 0.2 s. The clamp then pins both
				// ends at 1, which stops powerEnd from growing further.
				powerStart += Time.deltaTime * transmissionSpeedDecay;
				if (powerStart >= 1) {
					powerStart = 1;
					powerEnd = 1;
				}
		}
		// powerEnd keeps growing past 1 while powered; with speed 10 it reaches the receiver after
		// 0.1 s.
		if (isPowered || powerStart > 0) {
			powerEnd += Time.deltaTime * transmissionSpeed;
		}

        if (powerReceiver != null) {
            // Pushed every frame, not only on a change.
            powerReceiver.SetPower(powerEnd >= 1 && powerStart < 1);
        }
	}

	void OnDrawGizmosSelected() {
	}
}
