/*
 * Rocks and bobs a transform. Update sets a roll angle from three sine waves and smooth-damps the
 * world position toward followTarget plus a sine-wave offset. scaler multiplies the wobble and the
 * damping time together. It is tweened through the Scaler property, so BeginTween eases the whole
 * motion in from zero.
 */
using UnityEngine;

public class ShakeyShip : MonoBehaviour {

	public float targAngle;

	public SineWaveSettings angleWave;
	public SineWaveSettings angleWaveTwo;
	public SineWaveSettings angleWaveMultiplier;
	public Transform followTarget;

	public SineWaveSettings positionWaveX;
	public SineWaveSettings positionWaveY;
	public SineWaveSettings positionWaveZ;

	Vector3 initialOffset;
	Vector3 velo;
	public float smoothTime = 0.3f;
	public float scaler = 1.0f;

	public float Scaler
	{
		get
		{
			return scaler;
		}
		set
		{
			scaler = value;
		}
	}

	void Awake()
	{
		// The stored local position is what ResetPosition restores, while Update moves the world
		// position.
		initialOffset = transform.localPosition;
	}

	public SimpleTweenSettings beginTween;

	public void BeginTween()
	{
		// Setting zero first makes the tween always start from rest.
		scaler = 0f;
		Go.to(this, beginTween.duration, beginTween.Config.floatProp("Scaler", 1f));
	}

	public void Tween(float targetValue, float duration, GoEaseType easeType)
	{
		Go.to(this, duration, new GoTweenConfig().floatProp("Scaler", targetValue).setEaseType(easeType));
	}

	public void ResetPosition()
	{
		transform.localPosition = initialOffset;
	}

	// Update is called once per frame
	void Update ()
	{
		// For example, waves of 10, 0.5 and 2 give 10 * 0.5 + 2 = 7 degrees, and a scaler of 0.5
		// turns that into 3.5.
		float angle = angleWave.GetValue() * angleWaveMultiplier.GetValue() + angleWaveTwo.GetValue();

		transform.localRotation = Quaternion.AngleAxis(angle * scaler, Vector3.forward);

		Vector3 targPos = followTarget.position;
		Debug.DrawLine(transform.position, targPos, Color.red);
		Vector3 posOffset = new Vector3(positionWaveX.GetValue(), positionWaveY.GetValue(), positionWaveZ.GetValue());

		targPos += posOffset * scaler;

		velo = MathUtil.FixVelo(velo);

		Vector3 newPos = transform.position;
		// With scaler at 0, the smooth time is 0 and SmoothDamp moves almost straight to the
		// target.
		newPos.x = Mathf.SmoothDamp(newPos.x, targPos.x, ref velo.x, smoothTime* scaler);
		newPos.y = Mathf.SmoothDamp(newPos.y, targPos.y, ref velo.y, smoothTime * scaler);
		newPos.z = Mathf.SmoothDamp(newPos.z, targPos.z, ref velo.z, smoothTime * scaler);
		transform.position = newPos;
	}
}
