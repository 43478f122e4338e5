using UnityEngine;

// Toggles the 'isOn' field of switchables
// when this component recieves / loses power.

public class PoweredSwitch : MonoBehaviour, IPowerReceiver {

	[InspectorReadOnly]
	public bool hasPower;

    [Tooltip("default target will be automatically detected at runtime")]
	public Switchable defaultTarget;

	public SwitchArea.SwitchTarget[] targets;

	public SwitchArea.ActionType defaultPowerAction = SwitchArea.ActionType.SwitchOn;
    public SwitchArea.ActionType defaultUnpowerAction = SwitchArea.ActionType.SwitchOff;

	void Start() {
	    if (!hasPower) {
    	    hasPower = true; // SetPower acts only on a change
    	    SetPower(false); // force all targets to appropriate state
		}
	}

    public void SetPower(bool val) {
	    // This acts only on a change of state, so repeated calls with the same value never trigger
	    // targets again.
	    if (hasPower != val) {
		    hasPower = val;
            if (hasPower) {
                SwitchArea.TriggerAction(defaultTarget, defaultPowerAction);
                SwitchArea.ActivateTargets(targets);
            } else {
                SwitchArea.TriggerAction(defaultTarget, defaultUnpowerAction);
                SwitchArea.DeactivateTargets(targets);
            }
        }
    }
}
