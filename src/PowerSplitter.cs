/*
 * Node in the power graph that counts how many cached input sources report power and pushes the
 * result to every output receiver through SetPower. Input and output components are looked up once
 * in Init. UpdateStatus runs in Awake and Start, and again on every SetPower call from upstream.
 * SetPower ignores its argument and re-polls all inputs instead.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using URandom = UnityEngine.Random;

// graph node that accepts power from all inputs
// and transmits power to all outputs
public class PowerSplitter : MonoBehaviour, IPowerReceiver, IPowerSource {

    public GameObject[] inputs;
    public GameObject[] outputs;

    IPowerSource[] inputSources; // cached references from 'inputs'
    IPowerReceiver[] outputReceivers;

    public bool hasPower;

    [Tooltip("If true, all inputs MUST have power before any of the outputs get power.")]
    public bool requireAllInputs = true;

    void Awake() {
        Init();
        UpdateStatus();
    }

    void Start() {
        UpdateStatus();
    }

    void Init() {
        // Get and store reference to sources and receivers:
        inputSources = new IPowerSource[inputs.Length];
        outputReceivers = new IPowerReceiver[outputs.Length];
        for (int i = 0; i < inputs.Length; i++) {
            GameObject obj = inputs[i];
            // A null slot leaves a null entry in inputSources that UpdateStatus skips when
            // counting.
            if (obj == null) {
                Debug.LogError("null power input on " + name, this);
                continue;
            }
            var source = obj.GetComponent<IPowerSource>();
            inputSources[i] = source;
            if (source == null) {
                Debug.LogError("No PowerSource on object.", obj);
            }
        }
        for (int i = 0; i < outputs.Length; i++) {
            GameObject obj = outputs[i];
            if (obj == null) {
                continue;
            }
            var receiver = obj.GetComponent<IPowerReceiver>();
            outputReceivers[i] = receiver;
            if (receiver == null) {
                Debug.LogError("No PowerReceiver on object.", obj);
            }
        }
        UpdateStatus();
    }

    public void UpdateStatus() {
        hasPower = false;
        int poweredInputs = 0;
        for (int i = 0; i < inputSources.Length; i++) {
            if (inputSources[i] != null && inputSources[i].HasPower()) {
                poweredInputs++;
            }
        }
        // With 3 inputs and 2 powered, requireAllInputs true gives false and false gives true;
        // with no inputs the result is always false.
        hasPower = ((poweredInputs == inputSources.Length && poweredInputs > 0) ||
            (!requireAllInputs && poweredInputs > 0));

        // update outputs:
        for (int i = 0; i < outputReceivers.Length; i++) {
            // Receivers are notified every time, even when hasPower did not change.
            if (outputReceivers[i] != null) {
                outputReceivers[i].SetPower(hasPower);
            }
        }
    }

    public void SetPower(bool val) {
        UpdateStatus();
    }

    public bool HasPower() {
        return hasPower;
    }
}
