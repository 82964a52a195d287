/*
 * A shell that moves in a straight line from its spawn point to a target over moveTime. The body
 * child meanwhile follows a parabola in height, and trail effects are dropped along the way. When
 * the move timer ends, the shell has the howitzer explode and may fire evenly spaced mini shells
 * around the target. It then unregisters from the howitzer and destroys itself. Initialize must
 * run before the first Update, because it creates the move timer.
 */
using UnityEngine;

public class HowitzerProjectile : MonoBehaviour
{
    Vector3 startPosition = Vector3.zero;
    Vector3 targetPosition = Vector3.zero;

    [Header("Mini Bullet")]
    public int miniBulletCount = 3;
    public float miniBulletRadius = 2f;
    public float miniBulletMoveTime = 0.75f;

    public Timer trailTimer = new Timer(0.2f);
    [Header("Trail")]
    public GameObject trailPrefab;
    public float trailError = 0.25f;

    [Header("Parabolic Motion")]
    public float gravityVelocity = 9.8f;

    public Transform body;

    [HideInInspector] public Unit_Howitzer howitzer;    
    public Timer moveEndTimer = null;
    
    private int randomSeed = 0;
    private float currentVelocity = 0;
    private float currentHeight = 0;

    private bool hasMiniBullet = false;

    private bool isMiniBullet = false;
    public void Initialize(Unit_Howitzer howitzer, Vector3 targetPosition, float moveTime, float startHeight = 0f, bool hasMiniBullet = true, bool isMiniBullet = false)
    {
        this.howitzer = howitzer;

        this.isMiniBullet = isMiniBullet;
        this.hasMiniBullet = hasMiniBullet;
        startPosition = this.transform.position;
        this.targetPosition = targetPosition;

        // Chooses the launch speed so that height(t) = startHeight + v * t - g * t² / 2 reaches 0
        // at moveTime. Example: g 9.8, moveTime 1 and startHeight 0 give 4.9 upward.
        currentVelocity = (0.5f * gravityVelocity * moveTime * moveTime - startHeight) / moveTime;
        currentHeight = startHeight;

        body.localPosition = new Vector3(0, currentHeight, 0);
        moveEndTimer = new Timer(moveTime, false);
    }

    public void SetRandomSeed(int seed)
    {
        this.randomSeed = seed;
    }

    void Update()
    {
        // Ground position follows the move timer ratio, while height is integrated separately
        // below.
        this.transform.position = Vector3.Lerp(startPosition, targetPosition, moveEndTimer.Ratio);

        currentVelocity -= gravityVelocity * Time.deltaTime;
        currentHeight += currentVelocity * Time.deltaTime;

        // Snaps the height to the ground once the timer is full, so integration error cannot leave
        // the shell off zero on the last frame.
        if (moveEndTimer.Ratio >= 1)
            currentHeight = 0;
        

        body.localPosition = new Vector3(0, currentHeight, 0);

        if (trailTimer.Update(Time.deltaTime))
        {
            Vector3 error = transform.position + Random.insideUnitSphere * trailError;
            var bullet = SpriteFx.Pool.Spawn(trailPrefab, error);
            bullet.SetBodyYPos(body.localPosition.y);
        }

        if (moveEndTimer.Update(Time.deltaTime))
        {
            if (howitzer != null)
            {
                howitzer.Explode(transform.position, isMiniBullet);

                if (hasMiniBullet)
                {
                    // The seeded generator gives the same starting angle for the same seed, so
                    // mini shell directions are reproducible.
                    System.Random random = new System.Random(randomSeed);
                    float randomAngle = (float)(random.NextDouble() * 360.0);
    
                    for (int loop = 0; loop < miniBulletCount; loop++)
                    {
                        // Spreads the shells evenly. Example: a count of 3 and a start of 10
                        // degrees aim at 10, 130 and 250 degrees, each miniBulletRadius from the
                        // target.
                        float angle = randomAngle + (360f / miniBulletCount) * loop;

                        Vector3 target = targetPosition + BratavexUtility.GetVector3FromAngle(angle) * miniBulletRadius;
                        howitzer.FireBullet(transform.position, target, miniBulletMoveTime, 0, true);
                    }
                }
            
            }
            if (howitzer != null)
                howitzer.RemoveProjectile(this);
            Destroy(gameObject);
        }
    }
}
