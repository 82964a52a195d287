/*
 * Base for networked combat objects under Mirror: it exposes a body material, raises an event when
 * damage is applied, and routes position changes to the peer allowed to move the transform.
 * ReqSetPosition applies a move locally when this client holds transform authority. Otherwise a
 * client sends it to the server by Command, and the server sends it to the owning client by
 * TargetRpc. SetPosition then raises the server-side and client-side events.
 */
using System;
using Mirror;
using UnityEngine;

public abstract class CombatBehaviour : NetworkBehaviour
{
    public const string BodyMaterialParameterID = "Material";

    public EBodyMaterial                bodyMaterial = EBodyMaterial.Flesh;
    [NonSerialized] public NetworkTransformReliable networkTransform;
    protected bool                      transformAuthority;

    public virtual EBodyMaterial BodyMaterial => bodyMaterial;

    protected virtual void OnDrawGizmos()
    {

    }

    protected virtual void Awake()
    {
        // Null when the GameObject has no NetworkTransformReliable; OnStartClient then treats the
        // object as having no transform authority.
        networkTransform = GetComponent<NetworkTransformReliable>();
    }

    protected virtual void OnDestroy()
    {

    }

    protected virtual void Start()
    {

    }

    protected virtual void Update()
    {
        
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (networkTransform == null)
        {
            transformAuthority = false;
            return;
        }

        // Read once at client start; OnStartClient does not run on a dedicated server, so there
        // transformAuthority stays false and ReqSetPosition takes the TargetRpc path.
        transformAuthority = networkTransform.authority;
    }

    public void ReqSetPosition(Vector3 position, bool teleport = true)
    {
        Debug.Log($"ReqSetPosition : {position} {teleport}");

        if (transformAuthority)
        {
            SetPosition(position, teleport);
            return;
        }

        if (!isServer)
            CmdSetPosition(position, teleport);
        else
            TargetSetPosition(connectionToClient, position, teleport);
    }

    [Command]
    void CmdSetPosition(Vector3 position, bool teleport)
    {
        SetPosition(position, teleport);
    }

    [TargetRpc]
    void TargetSetPosition(NetworkConnectionToClient conn, Vector3 position, bool teleport)
    {
        SetPosition(position, teleport);
    }

    protected virtual void SetPosition(Vector3 position, bool teleport)
    {
        if (teleport == false)
        {
            transform.position = position;
        }
        else
        {
            transform.position = position;
        }

        // A client that moved locally forwards the event through CmdTeleportEvent so server
        // listeners still hear it; on a host both events fire locally.
        if (isServer)
            OnSetPositionServerside?.Invoke(position, teleport);
        else
            CmdTeleportEvent(position, teleport);

        if (isClient)
            OnSetPositionClientside?.Invoke(position, teleport);
    }

    [Command]
    void CmdTeleportEvent(Vector3 position, bool teleport)
    {
        OnSetPositionServerside?.Invoke(position, teleport);
    }

    public event Action<Vector3, bool>      OnSetPositionServerside;
    public event Action<Vector3, bool>      OnSetPositionClientside;

    public virtual EApplyDamageResult ApplyDamage(DamageInstance damage)
    {
        OnDamageApplied?.Invoke(damage);

        return EApplyDamageResult.Success;
    }

    public event Action<DamageInstance>          OnDamageApplied;
}
