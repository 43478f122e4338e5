/*
 * Locks a critter inside a capsule. Enter poses and halts it, snaps it to the capsule center,
 * turns off its component, world object and physics, and adds a SplittableMesh so it splits with
 * the level. Exit removes that mesh and restores everything, putting the critter back where its
 * saved position lies in the current split layout.
 */
using UnityEngine;

public class CritterPrisonState : CritterAIState
{
    Vector3 origLocalPos;
    Vector3 origWorldPos;
    public CritterCapsule capsule;
    public SplittableMesh smesh;
    
    public static void CritterEnterPrison(WalkyDude critter, CritterCapsule capsule)
    {
        var state = new CritterPrisonState();

        // The new state goes through InitState before EnterPrison, which uses dude to switch
        // state.
        critter.InitState(state);

        state.EnterPrison(capsule);
    }
    
    public void EnterPrison(CritterCapsule capsule)
    {
        // capsule is set before SetState because Enter reads capsule.center.
        this.capsule = capsule;
        dude.SetState(this);
    }
    


    public override void Enter()
    {
        Debug.Log("ENTER Prison State", this.dude);
        
        if(dude.brent.HasAnimation("idle_sitting"))
            dude.brent.PlayAnimation("idle_sitting", loop: false);
        else
            dude.brent.PlayAnimation("idle", loop: false);
            
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;

        // Keeps the skeleton drawn after the critter's own component is disabled just below.
        dude.brent.renderWhenDisabled = true;
        dude.meshRenderer.sortingOrder = config.prisonSortOrder;
        dude.enabled = false;
        dude.worldObject.enabled = false;
        
        dude.xform.position = capsule.center.position;
        dude.xform.rotation = capsule.center.rotation;
        // The floor angle follows the capsule's rotation.
        dude.SetFloorAngle (dude.xform.eulerAngles.z);

        // Saved, the world position unsplit, so Exit can put the critter back even after the mesh
        // was split around.
        origLocalPos = dude.brent.transform.localPosition;
        origWorldPos = GameController.instance.splitManager.GetUnsplitPosition(dude.xform.position);
        
        // Exit both removes this mesh from the split data and destroys it.
        smesh = dude.brent.gameObject.AddComponent<SplittableMesh>();
        
        dude.body.simulated = false;
    }
    
    public override void Update()
    {

    }
    
    public override void Exit()
    {
        if (dude.brent.HasAnimation("standup"))
        {
            dude.brent.PlayAnimation("standup", loop: false);
        }
        
        Debug.Log("Exit Prison State", this.dude);
        GameController.instance.splitManager.RemoveMeshFromData(smesh);
        GameObject.Destroy(smesh);
        
        dude.body.simulated = true;
        dude.brent.renderWhenDisabled = false;
        dude.brent.transform.localPosition = origLocalPos;
        dude.meshRenderer.enabled = true;
        dude.meshRenderer.sortingOrder = dude.defaultSortingOrder;
        // The saved unsplit position is mapped back into the current split layout.
        dude.xform.position = GameController.instance.splitManager.GetSplitPosition(origWorldPos); 
        dude.enabled = true;
        dude.worldObject.enabled = true;
    }
}
