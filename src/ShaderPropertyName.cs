using UnityEngine;

// A shader property name with its id looked up once.
public struct ShaderPropertyName {
	readonly int id;

	public ShaderPropertyName (string name) {
		id = Shader.PropertyToID(name);
	}

	public static implicit operator int (ShaderPropertyName p) {
		return p.id;
	}
}
