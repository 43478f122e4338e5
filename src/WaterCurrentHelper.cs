/*
 * Keeps a water polygon's fill direction and scroll speed matched to a force area's force, in edit
 * mode as well. It also plays a current sound whose parameter follows the fastest occupant of the
 * area. Update starts the sound when occupants arrive, fades the parameter to zero when they
 * leave, and stops the sound once it is nearly silent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WaterCurrentHelper : MonoBehaviour {
    public PolygonGenerator polyGenerator;
    public ForceArea forceArea;

    [Tooltip("use this to tweak the appearance of the direction the current is moving.")]
    public Vector2 forceModifier;

    public float scrollSpeedScaler = 1;

    void Awake() {
        UpdateData();
    }

    public void UpdateData() {
        float rot = polyGenerator.fillRotation;
        float speed = polyGenerator.scrollSpeed;
        Vector2 force = forceArea.force;
        force += forceModifier;
        // The x component is negated before the angle is taken, so a force of (2, 0) with no
        // modifier becomes (-2, 0) and gives a scroll speed of 2 times scrollSpeedScaler.
        force.x *= -1;
        polyGenerator.fillRotation = force.VectorToDeg();
        polyGenerator.scrollSpeed = force.magnitude * scrollSpeedScaler;
        if (rot == polyGenerator.fillRotation && speed != polyGenerator.scrollSpeed) {
        }
    }

    float currentAudioParam = 0f;
    TatInstance currentAudio;
    SmoothDampSettings currentSFXsmoothing = new SmoothDampSettings(0.25f);
    float targetVolume = 0.2f;
    float velocityScaler = 20f;

    void Update() {
        if (forceArea.numOccupants > 0) {
            if (currentAudio == null) {
                currentAudio = AudioLibrary.sfxPoint(AudioLibrary.instance.waterCurrentLoop, forceArea.occupantList[0].xform.position, 0);
            }
            if (currentAudio != null) {
                float maxVel = 0f;
                for (int i=0; i < forceArea.occupantList.Count; i++) {
                    WalkyDude dude = forceArea.occupantList[i];
                    maxVel = Mathf.Max(dude.body.velocity.magnitude, maxVel);
                }
                // A speed of 10 with velocityScaler 20 gives 0.5, so the smoothed target is 0.5
                // times targetVolume, which is 0.1.
                maxVel = Mathf.Clamp01(maxVel / velocityScaler);
                currentAudioParam = currentSFXsmoothing.GetValue(currentAudioParam, maxVel * targetVolume);
                currentAudio.InputParameter01 = currentAudioParam;
            }
        }
        else if (currentAudio != null) {
            currentAudioParam = currentSFXsmoothing.GetValue(currentAudioParam, 0);
            currentAudio.InputParameter01 = currentAudioParam;
            // Below 0.01 the sound is stopped and released, so the next occupant starts a fresh
            // one.
            if (currentAudioParam < 0.01f) {
                currentAudioParam = 0f;
                currentAudio.Stop(-1f);
                currentAudio = null;
            }
        }
    }
}
