/*
 * Simulates a damped 2D spring, driven by the ship's position as mapped through the split manager,
 * and turns its offset into a tilt and lift of the Spine "body" bone plus a matching rotation of
 * the critter quarters. FixedUpdate advances the spring, and Update applies it, stepping the
 * spring itself while time is paused. GetTapped kicks the spring with a random velocity, and
 * disabling tweens the tilt back to zero and resets the spring.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class SpaceshipWobbler : MonoBehaviour 
{
	public Spaceship spaceship; 

	private Vector3 lastPos; 
	private Vector3 basePos; 
	private Vector3 deltaVelo; 

    private Vector3 currDelta = Vector3.zero;
    public Vector3 CurrPos
    {
        get {
            return GameController.instance.splitManager.GetSplitPosition(basePos); 
        }
    }

	public float deltaSmoothSpeed = 0.5f; 

	Wobbler.SpringSegment spring;

	public float springLength = 0.1f;
	public float springConstant = 100f;
	public float frictionConstant = 0.2f;
	public float airFriction = 0.02f;
	public float springMass = 0.05f;

    public float deltaForceScaler = 10f;
    public float maxSpringVelocity = 20f;

    public float rotationAmount = 0.5f;
    public float rotationCap = 5;

    public float yScaler = 1;
    public float yCap = 0.1f;

    public RandomSettings tapRandomForce = new RandomSettings(5, 10f);

    Bone shipBone;

	public void Start()
	{
        Init();
	}

    bool _inited = false;
    void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Does nothing if the bone was never found; otherwise it eases bone and quarters back to level
    /// over 0.5 s.
    /// </summary>
    void OnDisable()
    {
        if (shipBone == null)
            return;

        Go.to(shipBone, 0.5f, new GoTweenConfig().floatProp("Rotation", 0, useLocalProp: false).setEaseType( GoEaseType.QuadOut ) );
        spaceship.critterQuartersContainer.TweenLocalRotation(Quaternion.identity, 0.5f, easeType: GoEaseType.QuadOut);

        spring.velocity = spring.position = Vector2.zero;
    }

    void OnApplicationQuit()
    {
        shipBone = null;
    }

    /// <summary>
    /// Runs once, from Start, OnEnable or GetTapped, whichever comes first. It reads
    /// spaceship.xform, so the ship's Awake must already have run.
    /// </summary>
    public void Init()
    {
        if (_inited)
            return;

        _inited = true; 

        basePos = spaceship.xform.position;
        lastPos = CurrPos;

        spring = new Wobbler.SpringSegment(Vector2.zero, Vector2.zero, Vector2.zero);
    }

	/// <summary>
	/// Force combines the frame's position change times deltaForceScaler, a pull toward
	/// springLength along the current offset, and two velocity dampings. Velocity is integrated
	/// with mass and capped at maxSpringVelocity, then the offset is integrated. Example: an offset
	/// of (0.3,0) with length 0.1 and constant 100 gives a pull of -20 in x.
	/// </summary>
	void FixedUpdate () 
	{
        // this gets split w/ the splitManager ALWAYS

		Vector3 currPos = CurrPos;
        Vector3 deltaPos = currPos - lastPos; 

        spring.force = Vector2.zero; 
		Vector2 oldVelo = spring.position; // hmm actually making it a force, not a velocity
		
		// spring force
		float dist = oldVelo.magnitude;
        spring.force += (Vector2) deltaPos * deltaForceScaler; 

        // spring force
        if (dist > 0) 
        {
            spring.force += (oldVelo / dist) * (dist - springLength) * -springConstant;
		}
		
		// spring friction
        spring.force += -spring.velocity * frictionConstant;

		// wind?
        spring.force += -spring.velocity * airFriction;
		
        float dt = Time.fixedDeltaTime; 

        // velo
        if (springMass != 0f && dt != 0f)
        {
            spring.velocity += spring.force / springMass * dt;
        }

        if (spring.velocity.magnitude > maxSpringVelocity)
            spring.velocity = spring.velocity.normalized * maxSpringVelocity;

        spring.velocity = MathUtil.FixVelo(spring.velocity);
        spring.position += spring.velocity * dt;

        // draw the line for debugging
        Debug.DrawLine(transform.position, transform.position + (Vector3) spring.position * 10f, Color.green);

        currDelta = (Vector3) spring.position;

		lastPos = currPos;
	}

    /// <summary>
    /// Tilt is currDelta.x times rotationAmount, clamped to ±rotationCap. The bone rises by the
    /// tilt's share of the cap times yCap: with the defaults, an x of 4 gives 2 degrees and a lift
    /// of 2/5 × 0.1 = 0.04.
    /// </summary>
    void Update()
    {
        // FixedUpdate does not run while timeScale is 0, so the spring is stepped here instead.
        if (Time.timeScale == 0)
            FixedUpdate();

        // lazy
        if (shipBone == null)
        {
            shipBone = spaceship.spineAnim.Skeleton.FindBone("body");
        }

        if ( shipBone != null)
        {
            shipBone.Rotation = Mathf.Clamp(currDelta.x * rotationAmount, -rotationCap, rotationCap);

            shipBone.Y = Mathf.Abs( shipBone.Rotation ) / rotationCap * yCap;

            spaceship.critterQuartersContainer.localRotation = Quaternion.Euler(0, 0, shipBone.Rotation);
        }
    }

    /// <summary>
    /// Sets each velocity axis to tapRandomForce's value with a random sign, then plays the tap
    /// sound.
    /// </summary>
    public void GetTapped()
    {
        if (!_inited)
            Init();

        spring.velocity = new Vector2(tapRandomForce.GetValue() * MathUtil.RandomSign(), tapRandomForce.GetValue() * MathUtil.RandomSign());

        spaceship.spineAnim.SFXTrigger(AudioLibrary.instance.tapSaucer);
    }
}
