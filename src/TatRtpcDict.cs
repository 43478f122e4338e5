using System.Collections.Generic;

// Global named sound parameters; sounds whose rtpc names one read it as their input.
public static class TatRtpcDict {
	static readonly Dictionary<string, float> values = new Dictionary<string, float>();

	public static void SetValue (string name, float value) {
		values[name] = value;
	}

	public static float GetValue (string name, float fallback) {
		float v;
		return values.TryGetValue(name, out v) ? v : fallback;
	}
}
