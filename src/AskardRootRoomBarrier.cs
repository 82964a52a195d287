/*
 * Animates a barrier sprite's _SplitValue between 0 and 1 every frame from three synced flags.
 * While blockNearPlayerEnable is set, it polls a box around itself for a PlayerAvatar, growing
 * when one is near and shrinking otherwise. ShowBarrier makes it grow to full. DestroyBarrier
 * makes it shrink, or with delay first grow to full until the server clears delayDestroy. Only the
 * server changes the flags.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// Askard 던전의 뿌리 방 배리어
/// </summary>
public class AskardRootRoomBarrier : NetworkBehaviour
{
    public SpriteRenderer spriteRenderer;
    MaterialPropertyBlock mpb;
    float splitValue = 0;
    public Timer checkTimer = new Timer(0.1f);
    public Vector2 castBoxSize = new Vector2(3, 1.5f);
    public float barrierShowSpeed = 3;
    public float barrierHideSpeed = 1;
    TopdownRigidbody[] hits     = new TopdownRigidbody[10];
    bool nearPlayer             = false;

    [SyncVar]
    public bool blockNearPlayerEnable = true;

    [SyncVar]
    public bool destroyStart = false;

    [SyncVar]
    public bool delayDestroy = false;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(this.transform.position, castBoxSize);
    }

    void Awake()
    {
        mpb = new MaterialPropertyBlock();
    }

    private void Update()
    {
        if(blockNearPlayerEnable)
        {
            if(checkTimer.Update(Time.deltaTime))
            {
                // nearPlayer is recomputed only when the timer fires and holds its value in
                // between.
                nearPlayer          = false;
                int cnt             = TopdownSpatialHash.BoxCastNonAlloc(this.transform.position, castBoxSize, hits);
                for(int i = 0; i < cnt; i ++)
                {
                    if(hits[i].GetComponent<CombatBehaviour>() is PlayerAvatar) nearPlayer = true;
                }
            }

            if(nearPlayer)
            {
                splitValue += Time.deltaTime * barrierShowSpeed;
            }
            else
            {
                splitValue -= Time.deltaTime * barrierHideSpeed;
            }
        }
        else if(destroyStart)
        {
            if(!delayDestroy)
            {
                splitValue -= Time.deltaTime * barrierHideSpeed;
            }
            else
            {
                // With the default show speed of 3, this fills from 0 in about 1 / 4.5 ≈ 0.22 s.
                splitValue += Time.deltaTime * barrierShowSpeed * 1.5f;
            }
        }
        else
        {
            splitValue += Time.deltaTime * barrierShowSpeed * 1.5f;
        }

        splitValue  = Mathf.Clamp01(splitValue);
        mpb.SetFloat("_SplitValue", splitValue);
        spriteRenderer.SetPropertyBlock(mpb);

        if(isServer)
        {
            // Clearing the flag once the barrier is full makes it shrink at barrierHideSpeed
            // (about 1 s with the default 1).
            if(delayDestroy && splitValue >= 1f)
            {
                delayDestroy = false;
            }
        }
    }

    public void ShowBarrier()
    {
        if(!isServer)
        {
            return;
        }
        this.blockNearPlayerEnable  = false;
    }

    public void DestroyBarrier(bool delay = false)
    {
        if(!isServer)
        {
            return;
        }
        this.destroyStart       = true;
        if(delay)
        {
            this.delayDestroy   = true;
        }
    }
}
