/*
 * Moves a seed at constant speed toward a target until its GravityController reports it grounded.
 * It then spawns totemPrefab there under the same parent, passes it the owner and half the owner's
 * standard damage, and destroys itself. Initialize must be called first, since isMoving starts
 * false.
 */
using Mirror;
using UnityEngine;

public class TotemSeed : MonoBehaviour
{
    public GameObject totemPrefab;

    private Vector3 moveVelocity;
    private float moveSpeed;
    private bool isMoving;
    private int additionalTotemCount;
    private UnitAvatar owner;

    private TopdownActorRenderingMetadata topdownActor;
    private GravityController gravityController;

    private void Awake()
    {
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        gravityController = GetComponent<GravityController>();
    }

    public void Initialize(UnitAvatar own, float height, Vector3 targetPosition, float speed, int additionalTotem = 0)
    {
        owner = own;
        // Only the direction is kept and Update scales it by speed, so the seed passes
        // targetPosition and flies on until it lands.
        moveVelocity = (targetPosition - transform.position).normalized;
        moveSpeed = speed;
        additionalTotemCount = additionalTotem;
        isMoving = true;

        topdownActor.YPos = height;
        gravityController.AddForce(5);
    }

    public void Update()
    {
        if (isMoving)
        {
            transform.position += moveSpeed * Time.deltaTime * moveVelocity;
            if (gravityController.IsGrounded)
            {
                isMoving = false;
                GameObject obj = Instantiate(totemPrefab, transform.position, Quaternion.identity, transform.parent);
                obj.GetComponent<Totem_Bullet>().Initialize(owner, owner.RequestStandardDamage() * 0.5f);
                Destroy(gameObject);
            }
        }
    }
}
