using UnityEngine;

/// <summary>
/// Stores its circle collider on start and has no behaviour per frame.
/// </summary>
public class TestWaterParticle : MonoBehaviour {
	public Color color;
	public tk2dSprite spr;
	public Rigidbody2D body;
	CircleCollider2D circle;
	
	public SineWaveSettings sineWave;

	// Use this for initialization
	void Start () {
		circle = GetComponent<CircleCollider2D>();
		
	}
	
	// Update is called once per frame
	void Update () {
	}
}
