/*
 * A serialized float that reads desktopValue when overrideDesktop is set on desktop. The
 * constructor copies value into desktopValue, so turning the override on changes nothing until it
 * is edited.
 */
using UnityEngine;
using System;

// A float with its own value on desktop builds.
[Serializable]
public struct PerPlatformFloat {
	public float value;
	public bool overrideDesktop;
	public float desktopValue;

	public PerPlatformFloat (float value) {
		this.value = value;
		overrideDesktop = false;
		desktopValue = value;
	}

	public float Value {
		get { return overrideDesktop && PlatformDetector.IsDesktop() ? desktopValue : value; }
	}

	public static implicit operator float (PerPlatformFloat p) {
		return p.Value;
	}
}
