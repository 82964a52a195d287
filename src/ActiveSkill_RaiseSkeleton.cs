/*
 * On cast, spawns the cast effect from the sprite effect pool at the cast target position and then
 * despawns the skill in the same call.
 */
using Mirror;
using UnityEngine;
using FMODUnity;

public class ActiveSkill_RaiseSkeleton : ActiveSkill
{
    public GameObject castFxPrefab;
    public GameObject raiseFxPrefab;
    public GameObject skeletonPrefab;
    public float summonedUnitLifeTime = 60f;
    public StudioEventEmitter summonSoundEvent;

    private RaycastHit2D[] hits = new RaycastHit2D[5];

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
        SpriteFx.Pool.Spawn(castFxPrefab, CastTargetPos);
        Despawn();
    }
}
