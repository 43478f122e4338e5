/*
 * Holds a component's powered state and fires OnPowerOn or OnPowerOff only when the stored value
 * actually changes. Incoming values pass through optional inversion and latching in the IsPowered
 * setter. The static helpers let other components on the same object treat a missing Powered as
 * always powered, and subscribe to its events when one is present.
 */
using UnityEngine;
using System;

// Provides a `powered` field that one can check to determine if this object is powered.

[DisallowMultipleComponent]
public class Powered : MonoBehaviour, IPowerReceiver {

    public bool initiallyPowered = false;

    public Action OnPowerOn;
    public Action OnPowerOff;

    [InspectorReadOnly]
    public bool isPowered;
    [Tooltip("if power is inverted, component is ON when it does not have power and OFF when it does.")]
    public bool invertPower;
    [Tooltip("if true, once powered ON it will stay ON forever.")]
    public bool stayPowered = false;
    [Tooltip("if true, this cannot be powered OFF if level has been won.")]
    public bool stayPoweredOnWin = false;
    public bool debugLog;

    public bool IsPowered {
        get {
            bool prev = isPowered;

            if (debugLog) {
                Debug.Log("Powered::get_IsPowered " + prev + "   (isPowered: " + isPowered + ")", this);
            }

            return prev;
        }
        set {
            bool prev = isPowered;

            if (invertPower) {
                // Inversion happens before latching, so with invertPower and stayPowered, once a
                // false input turns it on, later inputs never turn it off.
                value = !value;
            }

            // The latch holds only while already on; an unpowered object can still switch on.
            if (isPowered && stayPowered) {
                // leave 'isPowered' unchanged (stay powered)
            } else if (isPowered && stayPoweredOnWin && GameController.instance.winning) {
                // leave 'isPowered' unchanged (stay powered)
            } else {
                isPowered = value;
            }

            if (debugLog) {
                Debug.Log("Powered::set_IsPowered " + isPowered, this);
            }

            if (prev != isPowered) {
                if (isPowered && OnPowerOn != null) {
                    OnPowerOn();
                }
                if (!isPowered && OnPowerOff != null) {
                    OnPowerOff();
                }
            }
        }
    }

    void Start() {
        // Goes through the setter, so inversion applies and OnPowerOn fires if the result is on;
        // if it stays off, no event fires because isPowered already starts false.
        IsPowered = initiallyPowered;
    }

    public void SetPower(bool val) {
        this.IsPowered = val;
    }

    public static bool HasPower(MonoBehaviour component) {
        var dep = component.GetComponent<Powered>();
        // An object without a Powered component counts as powered.
        return dep != null ? dep.IsPowered : true;
    }

    public static void Initialize(MonoBehaviour component, Action onHandler, Action offHandler) {
        var dep = component.GetComponent<Powered>();
        if (dep != null) {
            dep.OnPowerOn += onHandler;
            dep.OnPowerOff += offHandler;
        }
    }
}
