/*
 * Wireless power node that sits in the ObjectRegistry lists while enabled and stores whatever
 * power value it is given. It raises OnPowerChanged only when that value flips. As an arc target,
 * it takes its position from the assigned arcSource and accepts an arc only while unpowered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PowerWirelessConnection : MonoBehaviour, IPowerReceiver, IPowerSource, IArcTarget {

    public bool hasPower;
    public PowerArcSource arcSource;
    [NonSerialized]
    public Transform xform;

    public bool debugLog;

    public event Action OnPowerChanged;

    void Awake() {
        xform = transform;
    }

    void OnEnable() {
        // Paired with OnDisable so the registries hold only enabled nodes.
        ObjectRegistry.wirelessPowerNodes.Add(this);
        ObjectRegistry.arcTargets.Add(this);
    }

    void OnDisable() {
        ObjectRegistry.wirelessPowerNodes.Remove(this);
        ObjectRegistry.arcTargets.Remove(this);
    }

    public Vector3 ArcPosition {
        get {
            return arcSource.xform.position;
        }
    }

    public Transform ArcTransform {
        get {
            return arcSource.xform;
        }
    }
    
    public bool CanReceiveArc() {
        return !this.hasPower;
    }

    public void SetPower(bool val) {
        bool wasPower = hasPower;
        if (debugLog) {
            Debug.Log("SetPower " + val, this);
        }
        hasPower = val;
        if (hasPower != wasPower && OnPowerChanged != null) {
            OnPowerChanged();
        }
    }

    public bool HasPower() {
        return this.hasPower;
    }
}
