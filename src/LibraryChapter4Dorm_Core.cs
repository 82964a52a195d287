/*
 * Runs a scripted encounter object whose server side polls scenario switches and reacts to each.
 * Starting the battle enables the battle zone's spawner and spawns a rotating ring of lasers. The
 * gate switches set power and lights on the gate objects and toggle a replicated light flag, and
 * the motion switch starts moving the body along a curve. Lasers are built on each client through
 * RpcCreateLaser and ended through RpcEndLaser when the zone clears. Only the server integrates
 * the rotation; it syncs it as a ushort that every instance decodes and spreads evenly across the
 * lasers each frame, and each switch reaction is guarded by its own done flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class LibraryChapter4Dorm_Core : NetworkBehaviour
{
    public BattleZone battleZone;
    /// <summary>
    /// Paces the server's switch polling; with 0.25 s the switches are read about four times a
    /// second instead of every frame.
    /// </summary>
    public Timer ckeckTimer = new Timer(0.25f);
    private bool isBattleStarted = false;
    private bool battleStartSwitchDone = false;
    [Header("Battle")]
    public string battleStartSwitchKey = "Scenario_Chapter4_Lion_BattleStart";

    /// <summary>
    /// Replicated to clients by Mirror; every instance fades the broken-gate lights toward opaque
    /// when true and transparent when false.
    /// </summary>
    [SyncVar]
    public bool isLightOn;
    private bool gateCloseSwitchDone = false;
    private bool gateOpenSwitchDone = false;
    [Header("Gate")]
    public string openGateSwitchKey = "Scenario_Chapter4_Lion_OpenGate";
    public string closeGateSwitchKey = "Scenario_Chapter4_Lion_CloseGate";
    public Transform[] gatePositions = new Transform[0];
    public SpriteRenderer[] brokenGateLightSpriteRenderers = new SpriteRenderer[0];

    public Transform body;
    private bool bodyMotionSwitchDone = false;
    [SyncVar]
    public bool motionStart;
    [Header("Body Motion")]
    public string bodyMotionSwitchKey = "Scenario_Chapter4_Lion_MotionStart";
    public Timer bodyMotionTimer = new Timer(1f);
    public AnimationCurve bodyMotionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Header("Laser")]
    public Vector2 laserBoxBottomLeft = new Vector2(-1.5f, -1.5f);
    public Vector2 laserBoxTopRight = new Vector2(1.5f, 1.5f);
    /// <summary>
    /// World-space corners of the laser box, fixed once in Start from the object's position plus
    /// the local offsets, so moving the object afterwards does not move the box.
    /// </summary>
    private Vector2 laserBoxBottomLeftPoint = Vector2.zero;
    private Vector2 laserBoxTopRightPoint = Vector2.zero;
    public float laserAngleSpeed = 360f;
    public float laserGroupAngle = 0f;
    private float curLaserSpeed = 0f;
    public int laserCount = 4;
    public Vector2 laserCreateOffset = new Vector2(0, 0.5f);
    public float laserCenterRadius = 1.25f;
    public Timer laserActiveTimer = new Timer(1f);
    /// <summary>
    /// Rotation packed into 0..65535 for replication; for example 90 degrees becomes (90/360)*65535
    /// = 16383.75, cast down to 16383, which a client decodes back to about 89.995 degrees.
    /// </summary>
    [SyncVar]
    public ushort laserGroupAngleForClient = 0;
    public GameObject laserOrigin;
    private List<LibraryChapter4Dorm_CoreLaser> laserList = new List<LibraryChapter4Dorm_CoreLaser>();

    public StudioEventEmitter laserSound;


    /// <summary>
    /// Draws the laser box in the editor around the current position, using the same offsets that
    /// Start bakes into world points.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Vector3 min = (Vector3)(transform.position + (Vector3)laserBoxBottomLeft);
        Vector3 max = (Vector3)(transform.position + (Vector3)laserBoxTopRight);
        Vector3 center = (min + max) / 2;
        Vector3 size = max - min;
        Gizmos.DrawWireCube(center, size);
    }

    void Start()
    {
        laserBoxBottomLeftPoint = transform.position + (Vector3)laserBoxBottomLeft;
        laserBoxTopRightPoint = transform.position + (Vector3)laserBoxTopRight;
    }

    void OnDestroy()
    {
        foreach (var laser in laserList)
        {
            Destroy(laser.gameObject);
        }
        laserList.Clear();

        if (laserSound)
            laserSound.Stop();
    }

    void Update()
    {
        if (isLightOn)
        {
            // Reads the first renderer's color and writes the stepped color to all of them, so the
            // array needs at least one entry and every renderer takes the first one's color; alpha
            // moves 10 per second, a full fade in 0.1 s.
            Color targetColor = brokenGateLightSpriteRenderers[0].color;
            targetColor.a = Mathf.MoveTowards(targetColor.a, 1, Time.deltaTime * 10);
            foreach(var spriteRenderer in brokenGateLightSpriteRenderers)
                spriteRenderer.color = targetColor;
        }
        else
        {
            Color targetColor = brokenGateLightSpriteRenderers[0].color;
            targetColor.a = Mathf.MoveTowards(targetColor.a, 0, Time.deltaTime * 10);
            foreach (var spriteRenderer in brokenGateLightSpriteRenderers)
                spriteRenderer.color = targetColor;
        }

        if (isServer)
        {
            if (laserList.Count > 0)
            {
                if (isBattleStarted)
                {
                    // Acceleration starts only once the first laser reports active, then grows by
                    // 30% of laserAngleSpeed per second up to laserAngleSpeed; with 360 that is
                    // 108 degrees per second squared, reaching full speed after about 3.3 s.
                    if (laserList[0].IsActive())
                    {
                        curLaserSpeed += (laserAngleSpeed * 0.3f * Time.deltaTime);
                        if (curLaserSpeed > laserAngleSpeed)
                            curLaserSpeed = laserAngleSpeed;
                    }
                }
                else
                {
                    // After the battle ends the spin brakes at laserAngleSpeed per second, so from
                    // full speed it stops in one second.
                    curLaserSpeed = Mathf.MoveTowards(curLaserSpeed, 0, laserAngleSpeed * Time.deltaTime);
                }

                laserGroupAngle += curLaserSpeed * Time.deltaTime;
                if (laserGroupAngle > 360)
                    laserGroupAngle -= 360;
                laserGroupAngleForClient = (ushort)((laserGroupAngle / 360f) * ushort.MaxValue);
            }
        }

        if (laserList.Count > 0)
        {
            // The host uses its float angle directly while clients decode the synced ushort; each
            // laser is then offset by an equal share of a turn, e.g. with laserCount 4 the lasers
            // sit at +0, +90, +180 and +270 degrees.
            float angleFromNetwork = isServer ? laserGroupAngle : ((float)laserGroupAngleForClient / ushort.MaxValue) * 360f;
            for (int i = 0; i < laserList.Count; ++i)
                laserList[i].laserAngle = angleFromNetwork + (i * 360) / (float)laserCount;

            // Only the first laser's phase is checked; once it is deletable the whole group is
            // destroyed and the list emptied, which also stops the rotation code above.
            if (laserList[0].IsDeletable())
            {
                for (int i = 0; i < laserList.Count; ++i)
                    Destroy(laserList[i].body.gameObject);
                laserList.Clear();
            }
        }

        if (isServer)
        {
            // Polling runs only on the server, each time the check timer reports an elapsed
            // interval; results reach clients through the SyncVars and RPCs.
            if (ckeckTimer.Update(Time.deltaTime))
            {
                if (!battleStartSwitchDone)
                {
                    if (SwitchManager.GetSwitch(battleStartSwitchKey, false))
                    {
                        battleStartSwitchDone = true;
                        isBattleStarted = true;

                        battleZone.spawner.enableSpawn = true;
                        // When the zone clears, the server stops acceleration and tells all
                        // clients to end their lasers, which then fade and are removed by the
                        // deletable check above.
                        battleZone.onClear += () =>
                        {
                            isBattleStarted = false;
                            RpcEndLaser();
                        };

                        RpcCreateLaser();
                    }
                }

                if (!gateOpenSwitchDone)
                {
                    if (SwitchManager.GetSwitch(openGateSwitchKey, false))
                    {
                        gateOpenSwitchDone = true;
                        // Each gate object is handled by whichever components it has: an IPower
                        // gets its lever power set and a LibraryFloorPassageDoor has its light
                        // switched, the opposite of the close branch below.
                        foreach (var t in gatePositions)
                        {
                            var go = t.gameObject;
                            var power = go.GetComponent<IPower>();
                            if (power != null)
                                power.SetPowerByLever(true);
                            var door = go.GetComponent<LibraryFloorPassageDoor>();
                            if (door != null)
                                door.LightOff();
                        }
                        isLightOn = false;
                    }
                }

                if (!gateCloseSwitchDone)
                {
                    if (SwitchManager.GetSwitch(closeGateSwitchKey, false))
                    {
                        gateCloseSwitchDone = true;
                        foreach (var t in gatePositions)
                        {
                            var go = t.gameObject;
                            var power = go.GetComponent<IPower>();
                            if (power != null)
                                power.SetPowerByLever(false);
                            var door = go.GetComponent<LibraryFloorPassageDoor>();
                            if (door != null)
                                door.LightOn();
                        }
                    }
                    isLightOn = true;
                }
                    
                // An empty key disables body motion entirely; otherwise motionStart is synced so
                // every instance animates the body.
                if (!bodyMotionSwitchDone && !string.IsNullOrEmpty(bodyMotionSwitchKey))
                {
                    if (SwitchManager.GetSwitch(bodyMotionSwitchKey, false))
                    {
                        bodyMotionSwitchDone = true;
                        motionStart = true;
                    }
                }
            }
        }

        if (body != null && motionStart)
        {
            bodyMotionTimer.Update(Time.deltaTime);
            // The curve maps the timer's Ratio to the body's local y, leaving x and z untouched.
            float bodyHeight = bodyMotionCurve.Evaluate(bodyMotionTimer.Ratio);
            Vector3 pos = body.localPosition;
            pos.y = bodyHeight;
            body.localPosition = pos;
        }
    }

    /// <summary>
    /// Runs on clients, including the host's own, and each instance builds its own laser objects
    /// from laserOrigin.
    /// </summary>
    [ClientRpc]
    public void RpcCreateLaser()
    {
        if (laserSound)
            laserSound.Play();

        Vector3 center = transform.position + (Vector3)laserCreateOffset;
        for (int i = 0; i < laserCount; ++i)
        {
            // Each laser is placed on a ring of laserCenterRadius around center at its evenly
            // spaced starting angle.
            GameObject go = Instantiate<GameObject>(laserOrigin, center + BratavexUtility.GetVector3FromAngle((i * 360) / (float)laserCount) * laserCenterRadius, Quaternion.identity);
            go.SetActive(true);
            LibraryChapter4Dorm_CoreLaser laser = go.GetComponent<LibraryChapter4Dorm_CoreLaser>();
            laser.SetLaserCenter(center, laserCenterRadius);
            laser.SetLaserbBox(laserBoxBottomLeftPoint, laserBoxTopRightPoint);
            laser.laserAngle = (i * 360) / (float)laserCount;

            // Damage checks are switched on only for the copy created where isServer is true, so
            // hits are applied on the host rather than once per client.
            if (isServer)
                laser.TurnOnDamageCheck();
            
            laserList.Add(laser);
        }
    }

    /// <summary>
    /// Marks every laser as ending and stops the sound; the list is cleared later, once the lasers
    /// become deletable.
    /// </summary>
    [ClientRpc]
    public void RpcEndLaser()
    {
        for (int i = 0; i < laserList.Count; ++i)
            laserList[i].EndLaser();

        if (laserSound)
            laserSound.Stop();
    }
}
