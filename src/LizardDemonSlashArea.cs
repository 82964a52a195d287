/*
 * A slash zone that waits for the animation's Anim_Begin event, then counts down its lifetime.
 * When damage checking is on, it asks the owning lizard demon every 0.2 s to hit each combat
 * behaviour found in its box. The animator moves from IDLE straight to LOOP, goes to END once the
 * lifetime is used up, and Anim_End destroys the object. Initialize must set the lifetime before
 * the attack begins.
 */
using UnityEngine;

public class LizardDemonSlashArea : MonoBehaviour
{
    public Animator2D_SpriteRenderer animator;
    public BoxCollider2D boxCollider2D;

    Timer lifeTimer = new Timer(0, false);
    Timer damageCheckTimer = new Timer(0.2f);

    Unit_LizardDemon owner;
    bool onDamageCheck = false;
    int dashAttackIndex;

    void Start()
    {
        var transitions = new System.Collections.Generic.List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(() => {
                return true;
            }), true),
            new FSMTransitionMetadata("LOOP", "END", new FSMTransitionCriteria(() => {
                return lifeTimer.Check();
            })),
        };

        animator.SetTransition(transitions);
    }

    public void Initialize(Unit_LizardDemon owner, int dashAttackIndex, float lifeTime, bool onDamageCheck)
    {
        this.onDamageCheck = onDamageCheck;
        this.owner = owner;
        this.dashAttackIndex = dashAttackIndex;

        this.lifeTimer.time = lifeTime;
        this.lifeTimer.Ratio = 0;
    }

    bool beginAttack = false;

    static Collider2D[] colliders = new Collider2D[20];
    void Update()
    {
        // Once the lifetime is spent nothing more runs, and the object waits for the END animation
        // to destroy it.
        if (lifeTimer.Check())
            return;

        if (beginAttack)
        {
            lifeTimer.Update(Time.deltaTime);

            if (onDamageCheck)
            {
                if (damageCheckTimer.Update(Time.deltaTime))
                {
                    // The box uses the collider's size and z rotation at its transform position,
                    // and the shared buffer holds at most 20 results.
                    int collider = Physics2D.OverlapBoxNonAlloc(boxCollider2D.transform.position, boxCollider2D.size, boxCollider2D.transform.localEulerAngles.z, colliders, CombatManager.Topdown1FLayerMask);

                    // A unit with several hitboxes inside the box can be passed to SlashAreaAttack
                    // once per hitbox in the same check.
                    for (int i = 0; i < collider; i++)
                    {
                        if (colliders[i].TryGetComponent<Hitbox>(out var hitbox))
                        {
                            CombatBehaviour item = hitbox.GetCombatBehaviour(0);

                            if (item)
                                owner.SlashAreaAttack(dashAttackIndex, boxCollider2D.transform.position, item);
                        }
                    }
                }
            }
        }
    }

    [AnimatorEvent]
    public void Anim_End()
    {
        Destroy(gameObject);
    }

    [AnimatorEvent]
    public void Anim_Begin()
    {
        beginAttack = true;
    }
}
