using UnityEngine;

/// <summary>
/// A read scroll: it appears at the reader's feet with the held scroll's height, faces the reader's
/// way, and on Open casts its skill toward the aimed point (on the server) before returning to its
/// pool.
/// </summary>
public class Scroll : ObjectPoolable
{
    private static SingleObjectPoolingFactory<Scroll> pool;
    public static SingleObjectPoolingFactory<Scroll> Pool =>
        pool ??= new SingleObjectPoolingFactory<Scroll>(Resources.Load<Scroll>("Scroll"));

    [Tooltip("The child raised by SetYPos; the object itself stays on the ground.")]
    public Transform body;

    private ActiveSkillEntity entity;
    private float yPos;

    public void Initialize(ActiveSkillEntity entity)
    {
        this.entity = entity;
    }

    public void SetYPos(float y)
    {
        yPos = y;
        if (body)
        {
            Vector3 local = body.localPosition;
            local.y = y;
            body.localPosition = local;
        }
    }

    /// <summary>
    /// Only the sign counts: negative faces left, as TopdownRigidbody.Direction.
    /// </summary>
    public void SetDirection(float direction)
    {
        Vector3 scale = transform.localScale;
        scale.x = Mathf.Sign(direction) * Mathf.Abs(scale.x);
        transform.localScale = scale;
    }

    /// <summary>
    /// The skill is cast at level 0, with no charm and no cost, from here toward position.
    /// </summary>
    public void Open(ItemController controller, Vector3 position)
    {
        if (entity && entity.magicPrefab && controller && controller.isServer)
        {
            UnitAvatar caster = controller.Avatar;
            ActiveSkill skill = ActiveSkill.Pool.Spawn(entity.magicPrefab, transform.position);
            skill.CreateMagic(null, entity, 0, 0, 0, caster, transform.position, position, yPos, caster.GetCustomStatUnsafe("MPSKILLDAMAGE"));
            skill.StartMagic();
        }
        Despawn();
    }
}
