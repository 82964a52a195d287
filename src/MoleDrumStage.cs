/*
 * Networked stage for the mole fight that turns server calls into client effects. Hit, StoneFall,
 * CreateHole and SurrenderAppear relay through ClientRpc methods to the stone, hole, warning and
 * surrender objects. Break sets the synced isBroken flag, which the transition built in Start
 * watches to switch the animator from IDLE to BROKEN.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;

public class MoleDrumStage : NetworkBehaviour
{
    public NewWeaponFireData stoneFireData;
    public float stoneHeight;
    public Animator2D_Basic animator2D;
    [SyncVar]
    public bool isBroken;
    public MoleDrumStageStone stone;
    public MoleDrumStageHole hole;
    public CameraBlend phaseChangePatternCamera;
    public MoleBossDead_Surrender surrenderObject;
    public ParticleSystem caveDustLeft;
    public ParticleSystem caveDustRight;
    System.Action onHeightOfStone;

    void Start()
    {
        animator2D.SetTransition(new System.Collections.Generic.List<FSMTransitionMetadata>(){
            new FSMTransitionMetadata("IDLE", "BROKEN", new FSMTransitionCriteria(()=>
            {
                return isBroken;
            }), false),
        });
    }

    public void Hit (float damage, UnitAvatar owner, Vector3 motionFrom, Vector3 motionTo)
    {
        // The damage goes through stoneFireData, launched at stoneHeight, while clients only get
        // an ellipse warning between the same two points.
        stoneFireData.CreateAttack(EDamageFromType.DirectAttack, damage, "", false, owner, motionFrom, motionTo, stoneHeight);
        RpcHitWarning(motionFrom, motionTo);
    }
    
    [ClientRpc]
    void RpcHitWarning (Vector3 motionFrom, Vector3 motionTo)
    {
        AOEWarningFactory.CreateAoe_Ellipse(motionFrom, motionTo, AOEWarningFactory.HostileWarningColor, 2, 1);
    }

    public void StoneFall (float targetHeightOfStone, System.Action onHeightOfStone)
    {
        if (isServer)
        {
            // The callback is stored only on the server instance. In RpcStoneActivate, clients
            // without it skip the null-conditional call, so it runs only where the server is also
            // a client.
            this.onHeightOfStone = onHeightOfStone;
            RpcStoneActivate(targetHeightOfStone);
        }
    }

    [ClientRpc]
    public void RpcStoneActivate (float targetHeightOfStone)
    {
        stone.Activate(stoneHeight, targetHeightOfStone, ()=>
        {
            onHeightOfStone?.Invoke();
        });
    }

    public void Break ()
    {
        isBroken = true;
    }

    public void CreateHole (Vector3 position, Vector3 scale)
    {
        if (isServer)
        {
            RpcCreateHole(position, scale);
        }
    }

    [ClientRpc]
    public void RpcCreateHole (Vector3 position, Vector3 scale)
    {
        // Every client places the single shared hole object, so a second call moves it rather than
        // adding another.
        hole.Activate();
        hole.transform.position = position;
        hole.transform.localScale = scale;
    }

    public void SurrenderAppear ()
    {
        RpcSurrenderAppear();
    }

    [ClientRpc]
    public void RpcSurrenderAppear ()
    {
        surrenderObject.Appear();
    }
}
