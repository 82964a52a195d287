/*
 * Keeps a particle idle until a named switch turns on, then flies it with growing speed toward the
 * target's position captured at that moment and destroys it, with an optional effect, on arrival.
 */
using UnityEngine;

public class LibraryChapter4Dorm_QliphothParticle: MonoBehaviour
{
    public float speed = 5;
    public float speedError = 0.5f;
    private float currentSpeed;
    public string switchName = "Chapter4_LionCore_Particle";
    private bool isActive = false;

    [Header("Target Settings")]
    public Transform target;
    private Vector3 targetPosition;

    public GameObject destroyFx;

    private void OnEnable()
    {
        // With speed 5 and speedError 0.5 the starting speed falls between 2.5 and 7.5.
        currentSpeed = speed * (1 + Random.Range(-speedError, speedError));
    }

    void Update()
    {
        if (isActive)
        {
            currentSpeed += speed * Time.deltaTime;
            Vector3 dir = targetPosition - transform.position;
            transform.position += dir.normalized * currentSpeed * Time.deltaTime;

            // Arrival means within 0.5 units, since 0.25 is a squared distance.
            if ((targetPosition - transform.position).sqrMagnitude < 0.25f)
            {
                if (destroyFx != null)
                    SpriteFx.Pool.Spawn(destroyFx, transform.position, null);
                Destroy(gameObject);
            }
        }
        else
        {
            if (SwitchManager.GetSwitch(switchName, false))
            {
                isActive = true;

                // The position is read only once; if target is null the particle heads to the
                // world origin.
                if (target != null)
                    targetPosition = target.position;
            }
        }
    }
}
