/*
 * A networked chair that the server slides toward a target point while carrying a melee collision
 * with it. It stops when it leaves the owner's prevent bounds, touches a tile or pit, or arrives.
 * Its hover height, the SyncVar yPos, drops from the start height near the target and then sinks
 * to 0, and every instance applies it to the body. SetMove must run before Update, because it sets
 * the owner that Update reads.
 */
using UnityEngine;
using Mirror;

public class LibraryGhostChair : NetworkBehaviour
{
    public SpriteRenderer bodySpriteRenderer;
    public SpriteRenderer bodyUnlitSpriteRenderer;
    public Transform body;
    private float moveSpeed;
    private Vector2 targetPos = Vector2.zero;
    private Vector3 startPos = Vector2.zero;

    public Timer silhouetteFxTimer = new Timer(0.05f);

    public Sprite[] bodySprites = new Sprite[5];
    public Sprite[] bodyUnlitSprites = new Sprite[5];

    float startYPos;
    [SyncVar]
    public float yPos;
    /// <summary>
    /// Writes through the Mirror setter with dirty bit 1, so the new height is sent to clients.
    /// </summary>
    public float NetworkyPos { get => yPos; set => GeneratedSyncVarSetter(value, ref yPos, 1uL, null); }
    public MeleeCollision collisionPrefab;
    MeleeCollision curCollision;

    bool moveStop = false;

    Timer raycastIntervalTimer = new Timer(0.05f);
    static RaycastHit2D[] hits = new RaycastHit2D[5];

    UnitAvatar owner = null;
    /// <summary>
    /// Only the server destroys the chair, and it despawns the carried collision at the same time.
    /// </summary>
    public void Destroy()
    {
        if (!isServer)
            return;

        NetworkServer.Destroy(gameObject);
        if (curCollision != null)
        {
            curCollision.Despawn();
            curCollision = null;
        }
    }

    void Update()
    {
        if (isServer)
        {
            #region 이동
            if (moveStop == false)
            {
                // Leaving the owner's prevent rectangle on any side stops movement, and moveStop
                // is never set back to false.
                if (owner.TopdownRigidbody.calculatedPreventActivation)
                {
                    Vector3 curPos = transform.position;

                    Vector2 bl = owner.TopdownRigidbody.calculatedPreventBottomLeft;
                    Vector2 tr = owner.TopdownRigidbody.calculatedPreventTopRight;

                    if (curPos.x < bl.x)
                        moveStop = true;
                    else if (curPos.x > tr.x)
                        moveStop = true;

                    if (curPos.y < bl.y)
                        moveStop = true;
                    else if (curPos.y > tr.y)
                        moveStop = true;
                }

                if (moveStop == false)
                {
                    if (raycastIntervalTimer.Update(Time.deltaTime))
                    {
                        // A zero-distance circle cast works as a 0.5 radius overlap test at the
                        // current position.
                        int wallHits = Physics2D.CircleCastNonAlloc(transform.position, 0.5f, Vector2.zero, hits, 0, CombatManager.TileLayerMask | CombatManager.PitLayerMask);
                        if (wallHits > 0)
                            moveStop = true;
                    }
                }

                if (moveStop == false)
                {
                    transform.position = Vector3.MoveTowards(transform.position, targetPos, moveSpeed * Time.deltaTime);

                    float dist = BratavexUtility.InverseLerp(transform.position, targetPos, startPos);
                    // The chair keeps startYPos until dist drops below 0.25, then lowers it
                    // linearly. Example: dist 0.1 with startYPos 2 gives 0.8.
                    float ratio = Mathf.Clamp(dist / 0.25f, 0, 1);
                    NetworkyPos = Mathf.Lerp(0, startYPos, ratio);

                    if (dist <= Mathf.Epsilon)
                        moveStop = true;
                }
            }

            if (moveStop == true)
            {
                // After stopping, the height sinks toward 0 at 10 units per second.
                if (yPos > 0)
                    NetworkyPos = Mathf.MoveTowards(yPos, 0, 10 * Time.deltaTime);
            }

            // The collision follows the chair each frame and is despawned on the first stopped
            // frame.
            if (curCollision)
            {
                curCollision.transform.position = transform.position;
                if (moveStop == true)
                {
                    curCollision.Despawn();
                    curCollision = null;
                }
            }
            #endregion
        }

        #region SilhouetteFx

        // Runs on server and clients alike, spawning an afterimage of the current body sprite
        // every 0.05 s while not stopped.
        if (!moveStop)
        {
            if (silhouetteFxTimer.Update(Time.deltaTime))
            {
                var curImage = SilhouetteFx.Pool.Spawn(transform.position);

                var scale = transform.localScale;
                curImage.SetSprite(bodySpriteRenderer.sprite, Color.white, scale, 0.3f);
            }
        }
        #endregion

        body.localPosition = new Vector3(0, yPos);
    }

    public void SetMove(Vector2 targetPos, float yPos, float speed, UnitAvatar owner)
    {
        this.owner = owner;
        this.raycastIntervalTimer.Ratio = 1f;

        startPos = transform.position;
        this.targetPos = targetPos;
        startYPos = yPos;
        body.localPosition = new Vector3(0, yPos);
        moveSpeed = speed;

        Vector2 dirVector = targetPos - (Vector2)transform.position;

        curCollision = MeleeCollision.Pool.Spawn(collisionPrefab.gameObject, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", owner.RequestStandardDamage(), 25, 2f,
            owner, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), ownerOrigin: transform.position, targetPos: targetPos);
        // Keeps the collision from tracking the owner's position, since Update moves it with the
        // chair instead.
        curCollision.attachOwnerPosition = false;

        //이미지 설정
        float angle = Mathf.Abs(BratavexUtility.GetAngle(dirVector));

        // Picks one of five sprites by the absolute angle, using bands that split at 22.5, 67.5,
        // 112.5 and 157.5. Index 4 covers 157.5 and above, and 100 gives index 2. The x scale sign
        // then mirrors the sprite for negative x.
        int index = 4;

        if (angle < 22.5f)
            index = 0;
        else if(angle < 67.5f)
            index = 1;
        else if(angle < 112.5f)
            index = 2;
        else if(angle < 157.5f)
            index = 3;

        bodySpriteRenderer.sprite = this.bodySprites[index];
        bodyUnlitSpriteRenderer.sprite = this.bodyUnlitSprites[index];
        body.localScale = new Vector3(1 * Mathf.Sign(dirVector.x), 1, 1);
    }

    public override bool Weaved() { return true; }
}
