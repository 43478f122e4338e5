/*
 * Stores a charge from 0 to 1 that rises while it receives power and falls while it does not, and
 * reports itself as a power source once charged. Power arrives through SetPower or through switch
 * changes. A cooldown timer freezes the charge for a while after it fills or after power is lost.
 */
using UnityEngine;

public class PowerCapacitor : MonoBehaviour, IPowerSource, IPowerReceiver {

    public float chargeSpeed;

	public float dischargeSpeed;

    [Tooltip("When capacitor loses power it will only discharge after this many seconds.")]
    public float dischargeDelay;

    public bool startPowered = false;

    public float charge;

    bool hasPower = false;

    public bool debugLog = false;

    float cooldown = 0;

    [Tooltip("If true, capacitor will ONLY be powered when it's at max charge. otherwise it will power on partial charge.")]
    public bool poweredWhenFull = true;

    [Tooltip("After becoming filled, the capacitor will stay filled for at least this many seconds.")]
    public float minimumFillTime = 2;

    void Awake()
    {
        if(startPowered)
        {
            charge = 1;
            hasPower = true;

            //have to rest so it doesnt deplete as soon as its charged.
            cooldown = minimumFillTime;
        }
    }

    void Start()
    {
        Switchable.Initialize(this, OnSwitchUpdated, OnSwitchUpdated);

        if (debugLog)
        {
            Debug.Log("PowerCapacitor Start. receiving power=" + IsReceivingPower + " charge=" + charge);
        }
    }

    public void OnSwitchUpdated()
    {
        this.hasPower = Switchable.IsSwitchedOn(this); 
    }

    public void SetPower(bool powered)
    {
        if (this.hasPower == true && powered == false)
        {
            // Losing power starts a wait of at least dischargeDelay and keeps any longer cooldown
            // already running.
            this.cooldown = Mathf.Max(dischargeDelay, cooldown);
        }

        if (hasPower != powered && debugLog)
        {
            Debug.Log("PowerCapacitor SetPower " + powered);
        }

        this.hasPower = powered;
    }

    public bool IsReceivingPower
    {
        get
        {
            return hasPower;
        }
    }

    public bool HasPower()
    {
        if (poweredWhenFull == true)
		{
            // With poweredWhenFull the source is on only at charge 1; otherwise any charge above 0
            // powers it.
            return charge >= 1;
		}
		else
		{
			return charge > 0;
		}
	}

    void Update()
    {
        // While cooling down, the charge neither rises nor falls.
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
            if (cooldown < 0)
            {
                cooldown = 0;
            }
            return;
        }

        if (hasPower == true)
        {
            if (charge < 1)
            {
                // Example: chargeSpeed 0.5 takes an empty capacitor to full in 2 seconds of power.
                charge += chargeSpeed * Time.deltaTime;

                if (charge >= 1)
                {
                    charge = 1;

                    //start cooldown now that its full
                    cooldown = minimumFillTime;
                }
            }
        }
        else
        {
            charge -= dischargeSpeed * Time.deltaTime;
            if (charge <= 0)
            {
                charge = 0;
            }
        }
    }
}
