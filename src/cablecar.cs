/*
 * Moves a basket along a Rope between two station areas, carrying one WalkyDude per trip. Start
 * places the basket at the start or the end and activates that station. Update maps position onto
 * rope segments and sways the basket unless a tap tween is playing. SendCritter runs
 * TransferSequence, which hands the dude a cablecar state that follows position and tweens
 * Position and tints toward the other station. It then waits for the basket to settle before
 * walking the dude out and activating the destination. lastUsageLookup and cooldown keep the same
 * dude from riding again right away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cablecar : MonoBehaviour {
    public bool startAtEnd;
    public Rope cable;
    public CablecarStationArea startArea;
    public CablecarStationArea endArea;
    public GameObject basket;
    public tk2dSprite basketSprite;
    public Transform basketCritterAnchor;

    public float cooldown = 2f;
    Dictionary<WalkyDude, float> lastUsageLookup = new Dictionary<WalkyDude, float>();

    TatInstance loopSound;
    CablecarStationArea currentStation;

    public float minPosition = 0.05f;
    public float maxPosition = 0.95f;
    public float position;
    /// <summary>
    /// This property lets Go's floatProp("Position") tween the field by name.
    /// </summary>
    public float Position {
        get { return position; }
        set { position = value; }
    }

    public SuperSimpleTweenSettings transferTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);

    public SineWaveSettings basketSwayWave;
    CritterCablecarState cablecarCritterState;
    AbstractGoTween basketTween;

    #region Basic Lifecycle
    void Start() {
        startArea.active = false;
        endArea.active = false;

        if (startAtEnd) {
            position = 1f;
            SetActiveStation(endArea);
        } else {
            SetActiveStation(startArea);
        }
    }

    void OnEnable() {
        ObjectRegistry.cablecars.Add(this);
    }

    void OnDisable() {
        ObjectRegistry.cablecars.Remove(this);
    }
    #endregion

    #region Activation states
    void SetActiveStation(CablecarStationArea station) {
        currentStation = station;
        currentStation.active = true;
    }

    public bool CanDudeRide(WalkyDude dude) {
        if (lastUsageLookup.ContainsKey(dude)) {
            // For example, with cooldown 2 and a last ride at t = 10, riding is refused until
            // after t = 12.
            return Time.time - lastUsageLookup[dude] > cooldown;
        }
        return true;
    }

    #endregion

    void Update() {
        UpdatePosition();

        if (cablecarCritterState != null) {
            cablecarCritterState.UpdateCarPosition(position);
        }
    }

    #region Movement
    void UpdatePosition() {
        float p = Mathf.Clamp(position, minPosition, maxPosition);
        // With 11 segments and p = 0.55, 10 × 0.55 = 5.5 gives startIndex 5 and remainder 0.5, so
        // the basket sits halfway between segments 5 and 6.
        int startIndex = Mathf.Clamp(Mathf.FloorToInt((cable.numSegments - 1) * p), 0, cable.numSegments - 1);
        float remainder = ((cable.numSegments - 1) * p) % 1;

        Vector3 targetPos;
        if (remainder > 0) {
            targetPos = Vector3.Lerp(cable.segments[startIndex].Position, cable.segments[startIndex + 1].Position, remainder);
        } else {
            targetPos = cable.segments[startIndex].Position;
        }
        
        basket.transform.position = targetPos;

        if (basketTween != null) {
            if (basketTween.state == GoTweenState.Complete || basketTween.state == GoTweenState.Destroyed) {
                // A finished or destroyed tap tween is dropped, and swaying resumes on the next
                // frame.
                basketTween = null;
            }
        } else {
            // Sway fades toward the stations: position 0.5 gives amplitude 1, position 0.95 gives
            // (1 − 0.9) × 5 = 0.5, and either end gives 0.
            float amp = Mathf.Min(1, (1 - Mathf.Abs(position - 0.5f) * 2) * 5);
            basket.transform.localRotation = Quaternion.AngleAxis(basketSwayWave.GetValue() * amp, Vector3.forward);
        }
    }

    #endregion

    #region Transfer
    public void SendCritter(WalkyDude dude) {
        StartCoroutine(TransferSequence(dude));
    }

    IEnumerator TransferSequence(WalkyDude dude) {
        currentStation.active = false;
        // The target is whichever station the car is not currently at.
        CablecarStationArea targetStation = (currentStation == startArea) ? endArea : startArea;
        cablecarCritterState = CritterCablecarState.EnterCablecar(targetStation, dude);
        
        dude.SFXTrigger(AudioLibrary.instance.cablecarCritterEnter);
        yield return new WaitForSeconds(0.5f);

        // Cable car
        basketSprite.SFXTrigger(AudioLibrary.instance.cablecarStart);
        loopSound = AudioLibrary.sfxTracked(AudioLibrary.instance.cablecarLoop, basketSprite.transform, 1);

        // currentStation still holds the departure station here, because SetActiveStation runs
        // only at the end, so leaving the start heads to 1 and leaving the end heads to 0.
        float targPos = (currentStation == startArea) ? 1 : 0;
        Go.to(this, transferTween.duration, Go.GetConfig.floatProp("Position", targPos).setEaseType(transferTween.easeType));
        
        Go.to(basketSprite, transferTween.duration, Go.GetConfig.colorProp("color", targetStation.backgroundLayer.tintColor).setEaseType(transferTween.easeType));

        // The dude's brent is tinted only when canEscherJump is false.
        if (!dude.canEscherJump) {
            Go.to(dude.brent, transferTween.duration, Go.GetConfig.colorProp("Color", targetStation.backgroundLayer.tintColor).setEaseType(transferTween.easeType));
        }

        yield return new WaitForSeconds(transferTween.duration);
        basketSprite.SFXTrigger(AudioLibrary.instance.cablecarStop);
        if (loopSound != null) { loopSound.Stop(); }

        yield return new WaitForSeconds(0.5f);

        float startTime = Time.time;
        // Waits until the basket's tilt is within 20 degrees of level, for at most 2 seconds.
        // DeltaAngle maps, for example, 350 degrees to -10.
        while (Mathf.Abs(Mathf.DeltaAngle(0, basket.transform.localEulerAngles.z)) > 20 && Time.time - startTime < 2) { yield return null; }
        Debug.Log(basket.transform.localEulerAngles);

        dude.SFXTrigger(AudioLibrary.instance.cablecarCritterExit);

        if (targetStation.forceWalkDirection) {
            dude.SetDirection(targetStation.walkDirection);
        }

        dude.Walk();
        // The time is recorded on arrival, so the cooldown counts from when the dude steps off.
        lastUsageLookup[dude] = Time.time;
        SetActiveStation(targetStation);
    }
    #endregion


    /// <summary>
    /// Critter hits the cable car, causing it to oscillate and transfer some energy to the cable.
    /// </summary>
    /// <param name="tapPos">Impact position.</param>
    public void TapBasket(Vector3 tapPos) {
        basket.SFXTrigger(AudioLibrary.instance.cablecarCritterExit);
        // Position picks the tapped segment: 10 segments at 0.55 give index 5, and the clamp turns
        // a position of 1 into index 9.
        cable.GetTapped(Mathf.Clamp(Mathf.FloorToInt(position * cable.numSegments), 0, cable.numSegments - 1), tapPos);

        // Destroying the running tween lets each tap start a fresh swing.
        if (basketTween != null) { basketTween.destroy(); }
        Vector3 endRot = basket.transform.localEulerAngles;
        // The target rounds to the nearest whole turn: z = 30 gives round(390/360) = 1, so 360; z
        // = 200 gives round(560/360) = 2, so 720. Either way the basket comes back level, and the
        // BackOut ease overshoots first.
        endRot.z = Mathf.RoundToInt((endRot.z + 360) / 360) * 360;
        basketTween = Go.to(basket.transform, 1.5f, Go.GetConfig.localEulerAngles(endRot).setEaseType(GoEaseType.BackOut));
    }
}
