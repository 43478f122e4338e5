/*
 * A serialized bool that reads desktopValue instead of value when overrideDesktop is set and the
 * platform reports desktop. It converts to bool implicitly.
 */
using UnityEngine;
using System;

// A bool with its own value on desktop builds.
[Serializable]
public struct PerPlatformBool {
	public bool value;
	public bool overrideDesktop;
	public bool desktopValue;

	public PerPlatformBool (bool value) {
		this.value = value;
		overrideDesktop = false;
		desktopValue = value;
	}

	public bool Value {
		get { return overrideDesktop && PlatformDetector.IsDesktop() ? desktopValue : value; }
	}

	public static implicit operator bool (PerPlatformBool p) {
		return p.Value;
	}
}
