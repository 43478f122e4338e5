/*
 * Post effect that holds a torn-edge geometry reference; Render only passes the screen texture to
 * the base class.
 */
using UnityEngine;

public class TornEdgePostEffect : PostEffect {
	
	public TornEdgeGeometry geometry;
	
	public override void Render (RenderTexture screenTexture) {
		base.Render(screenTexture);
	}
	
}
