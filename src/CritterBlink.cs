using UnityEngine;
using Spine;
using Spine.Unity;

/// <summary>
/// Blinks on track 1 at random intervals so blinking layers over the body anim on track 0.
/// </summary>
public class CritterBlink : MonoBehaviour
{

    public SkeletonAnimation spineAnim;

    // how long until we go for the next blink
    float timeTilBlink;

    public RandomSettings blinkRandomInterval;

    // normal blink speed is 1
    public RandomSettings blinkRandomSpeed;

    void Start()
    {
    }

    public void SetEyesClosed(bool val)
    {
        if (val)
        {
            spineAnim.state.ClearTrack(1);

            // Holds the blink at its half point as the closed-eye pose, and pushes the next blink
            // far off.
            var blinkTrack = spineAnim.state.SetAnimation(1, "blink", false, 0f);
            blinkTrack.Time = blinkTrack.EndTime * 0.5f;
            timeTilBlink = 1000000f;
        }
        else
        {
            spineAnim.state.ClearTrack(1);
            
            // don't wait around, start blinking immidately
            timeTilBlink = 0;
        }
    }

    void Update()
    {
        timeTilBlink -= Time.deltaTime;

        if (timeTilBlink <= 0)
        {
            // The random speed is passed as the time scale argument of SetAnimation.
            BlinkNow(blinkRandomSpeed.GetValue());
        }
    }

    public void BlinkNow(float timeScaler)
    {
        if (spineAnim.state != null)
        {	
		    // play a blink anim on the second track
            spineAnim.state.SetAnimation(1, "blink", false, timeScaler);
        }
        else
        {
            Debug.LogWarning("Critter wanted to blink, but spine anim state is null!");
        }

        timeTilBlink = blinkRandomInterval.GetValue();
    }
}
