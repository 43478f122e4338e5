/*
 * Turns how far an object moved since the previous frame into a 0 to 1 parameter on a sound
 * instance, optionally smoothed by SmoothDamp with separate rise and fall times. RTPCSpeedModifier
 * does this in LateUpdate for its own transform; SoundSpeedModifier holds the same logic as
 * serializable data whose owner calls Init once, then Update each frame with a position and sound,
 * and adds a min and max clamp.
 */
using UnityEngine;

public class RTPCSpeedModifier : MonoBehaviour
{
    public TatInstance soundInstance;
    public string rtpcValueName;
    public bool smooth;
    public float scaler = 1f;
    public float smoothTimeAccel = 0.5f;
    public float smoothTimeDecel = 0.5f;

    [InspectorReadOnly]
    public float value;

    private Vector3 lastPosition;
    private Transform xform;

    private float smoothVelocity;
    private float smoothedDelta;

    void Awake()
    {
        xform = transform;
        lastPosition = xform.position;
    }

    void OnEnable()
    {
        // Re-reading the position here keeps movement made while disabled from counting as one
        // large jump.
        lastPosition = xform.position;
    }

    void LateUpdate()
    {
        Vector3 wp = xform.position;
        // This is distance per frame, not per second, so the same motion gives a larger value at a
        // lower frame rate.
        Vector3 delta = wp - lastPosition;
        float measuredSpeed;
        if (smooth) {
            // The fall time applies when the new distance is below the smoothed one and the rise
            // time otherwise, so slowing and speeding up can ease at different rates.
            float st = (delta.magnitude < smoothedDelta) ? smoothTimeDecel : smoothTimeAccel;
            smoothVelocity = MathUtil.FixVelo(smoothVelocity);
            smoothedDelta = Mathf.SmoothDamp(smoothedDelta, delta.magnitude, ref smoothVelocity, st);
            measuredSpeed = smoothedDelta;
        }
        else {
            measuredSpeed = delta.magnitude;
        }
        // scaler maps distance to 0 to 1: moving 0.02 units with scaler 25 gives 0.5, and anything
        // past 1 is clamped.
        value = Mathf.Clamp01(measuredSpeed * scaler);
        if (soundInstance != null) {
            soundInstance.InputParameter01 = value;
        }
        lastPosition = wp;
    }
}

[System.Serializable]
public class SoundSpeedModifier
{
    public bool smooth;
    public float scaler = 1f;
    public float smoothTimeAccel = 0.5f;
    public float smoothTimeDecel = 0.5f;

    public float max = 1f;
    public float min = 0f;

    [InspectorReadOnly]
    public float value;

    private Vector3 lastPosition;
    private Transform xform;

    private float smoothVelocity;
    private float smoothedDelta;

    public SoundSpeedModifier Clone()
    {
        // MemberwiseClone copies every field, so a clone starts with the same smoothing state and
        // last position.
        return MemberwiseClone() as SoundSpeedModifier;
    }

    public void Init(Vector3 currentPosition)
    {
        lastPosition = currentPosition;
    }

    public void Update(Vector3 currentPosition, TatInstance soundInstance)
    {
        Vector3 delta = currentPosition - lastPosition;
        float measuredSpeed;
        if (smooth) {
            float st = (delta.magnitude < smoothedDelta) ? smoothTimeDecel : smoothTimeAccel;
            smoothVelocity = MathUtil.FixVelo(smoothVelocity);
            smoothedDelta = Mathf.SmoothDamp(smoothedDelta, delta.magnitude, ref smoothVelocity, st);
            measuredSpeed = smoothedDelta;
        }
        else {
            measuredSpeed = delta.magnitude;
        }
        value = Mathf.Clamp01(measuredSpeed * scaler);
        // min and max apply after the 0 to 1 clamp, so they can only narrow that range.
        if (value > max) value = max;
        if (value < min) value = min;
        // Callers must pass a non-null sound instance.
        soundInstance.InputParameter01 = value;
        lastPosition = currentPosition;
    }

    /// <summary>
    /// Only the smoothing is cleared; lastPosition stays, so call Init too when the object has
    /// moved in the meantime.
    /// </summary>
    public void Reset()
    {
        smoothVelocity = 0;
        smoothedDelta = 0;
    }
}
