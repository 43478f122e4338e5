using System;
using UnityEngine;

// this is a general switchable base class, anything can subclass this, it is just a sort of glorified delegate
// ideally each event callback could be attached at runtime, like all switchables do something in their onswitchedoff property
[DisallowMultipleComponent]
public class Switchable : MonoBehaviour
{
	public Action OnSwitched; 
	public Action OnSwitchedOn; 
	public Action OnSwitchedOff;

	[NonSerialized]
	public bool isActive;

    public bool debugLog;

    public bool initiallyActive = true;

	public bool IsActive
	{
		get
		{
            if (debugLog)
                Debug.Log(name + " Switchable::get_IsActive " + isActive, this);
			
            return isActive;
		}
		set
		{
			bool old = isActive;
			
			isActive = value;

            if (debugLog)
                Debug.Log(name + " Switchable::set_IsActive " + isActive, this);

			// Callbacks fire only on a real change; setting the same value only logs.
			if (old != isActive)
			{
				if (OnSwitched != null)
					OnSwitched();

				if (isActive && OnSwitchedOn != null)
					OnSwitchedOn();

				if (!isActive && OnSwitchedOff != null)
					OnSwitchedOff();

				OnSwitchChanged();
			}				
		}
	}

    /// <summary>
    /// Start applies initiallyActive; since isActive starts false, a true value fires the on
    /// callbacks.
    /// </summary>
    void Start()
    {
        IsActive = initiallyActive;
    }

	[ContextMenu("Switch On")]
	public void SwitchOn()
	{
		IsActive = true; 
	}

	[ContextMenu("Switch Off")]
	public void SwitchOff()
	{
		IsActive = false; 
	}

	[ContextMenu("Toggle OnOff")]
	public void SwitchToggle()
	{
		IsActive = !IsActive; 
	}

	public virtual void OnSwitchChanged()
	{

	}

	public static bool IsSwitchedOn(MonoBehaviour component)
	{
		Switchable switchable = component.GetComponent<Switchable>();

		// A component with no Switchable counts as switched on.
		return switchable != null ? switchable.IsActive : true;
	}

	// subscribe to switchable's delegates, only if they exist
	public static void Initialize(MonoBehaviour component, Action onHandler, Action offHandler)
	{
		Switchable switchable = component.GetComponent<Switchable>();

		// Handlers are added only, never removed here; calling twice subscribes twice.
		if (switchable != null)
		{
			switchable.OnSwitchedOn += onHandler;
			switchable.OnSwitchedOff += offHandler;
		}
	}
}
