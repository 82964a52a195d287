using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled sprite effect. The root stands on the ground (its position sorts the effect), the
/// body child carries the sprite and is raised by SetBodyYPos. The animator plays IDLE once and
/// exits, or the transitions of overrideAnimationTransition; on exit the effect returns to its pool.
/// </summary>
public class SpriteFx : ObjectPoolable
{
    /// <summary>Whose effect it is, as seen by the local player: 1 is the local player's, 0 a party member's.</summary>
    public enum EShowType
    {
        Others = 0,
        My = 1
    }

    /// <summary>Pools of sprite effects, one per prefab.</summary>
    public static class Pool
    {
        private static readonly Dictionary<GameObject, SingleObjectPoolingFactory<SpriteFx>> factories =
            new Dictionary<GameObject, SingleObjectPoolingFactory<SpriteFx>>();

        public static SpriteFx Spawn(GameObject prefab, Vector3 position, GameObject owner = null)
        {
            if (prefab == null)
            {
                Debug.LogWarning("SpriteFx.Pool.Spawn: no prefab");
                return null;
            }
            if (!factories.TryGetValue(prefab, out SingleObjectPoolingFactory<SpriteFx> factory))
            {
                SpriteFx prefabFx = prefab.GetComponent<SpriteFx>();
                if (prefabFx == null)
                {
                    Debug.LogWarning($"SpriteFx.Pool.Spawn: {prefab.name} has no SpriteFx");
                    return null;
                }
                factory = new SingleObjectPoolingFactory<SpriteFx>(prefabFx);
                factories.Add(prefab, factory);
            }
            SpriteFx fx = factory.Spawn(position);
            fx.Owner = owner;
            return fx;
        }

        /// <summary>Spawns the effect prefab kept in Resources under SpriteFx/name.</summary>
        public static SpriteFx Spawn(string name, Vector3 position, GameObject owner = null)
        {
            GameObject prefab = Resources.Load<GameObject>("SpriteFx/" + name);
            if (prefab == null)
            {
                Debug.LogWarning($"SpriteFx.Pool.Spawn: no effect named {name}");
                return null;
            }
            return Spawn(prefab, position, owner);
        }
    }

    public Transform body;
    public Animator2D_SpriteRenderer animator2D;

    /// <summary>Gives the transitions instead of the default IDLE-to-EXIT, e.g. for looping circles.</summary>
    public SpriteFxAnimation overrideAnimationTransition;

    [Header("Multiplayer")]
    [Range(0f, 1f)]
    public float transparentAlphaOnMultiplayer = 0.3f;

    /// <summary>The object the effect belongs to (may be null).</summary>
    public GameObject Owner { get; private set; }

    private Color defaultColor = Color.white;
    private Vector3 defaultScale = Vector3.one;
    private Quaternion defaultRotation = Quaternion.identity;
    private bool initialized;

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;
        if (body == null)
        {
            body = animator2D != null ? animator2D.transform : transform;
        }
        if (animator2D == null)
        {
            animator2D = GetComponentInChildren<Animator2D_SpriteRenderer>();
        }
        if (overrideAnimationTransition == null)
        {
            overrideAnimationTransition = GetComponent<SpriteFxAnimation>();
        }
        defaultScale = transform.localScale;
        defaultRotation = transform.rotation;
        if (animator2D != null)
        {
            defaultColor = animator2D.GetColor();
            animator2D.onExit += OnAnimationExit;
        }
    }

    public override void OnSpawn()
    {
        Initialize();
        if (overrideAnimationTransition != null)
        {
            overrideAnimationTransition.Bind(this);
        }
        if (animator2D != null)
        {
            animator2D.SetTransition(overrideAnimationTransition != null
                ? overrideAnimationTransition.GetTransitions()
                : GetDefaultTransition());
            animator2D.SetEntryState();
        }
    }

    public override void OnDespawn()
    {
        Owner = null;
        transform.localScale = defaultScale;
        transform.rotation = defaultRotation;
        if (animator2D != null)
        {
            animator2D.SetColor(defaultColor);
        }
    }

    private static List<FSMTransitionMetadata> GetDefaultTransition()
    {
        return new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", FSMTransitionMetadata.ExitState, new FSMTransitionCriteria(() => true), true)
        };
    }

    private void OnAnimationExit()
    {
        Despawn();
    }

    /// <summary>Facing: the sign of the x scale (1 right, -1 left).</summary>
    public float Direction
    {
        get => Mathf.Sign(transform.localScale.x);
        set
        {
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Sign(value) * Mathf.Abs(scale.x);
            transform.localScale = scale;
        }
    }

    public void SetColor(Color color)
    {
        Initialize();
        if (animator2D != null)
        {
            animator2D.SetColor(color);
        }
    }

    public void SetBodyYPos(float y)
    {
        Initialize();
        if (body == transform)
        {
            return;
        }
        Vector3 local = body.localPosition;
        local.y = y;
        body.localPosition = local;
    }

    public void SetRotation(Vector3 eulerAngles)
    {
        transform.eulerAngles = eulerAngles;
    }

    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    /// <summary>Parents the effect, keeping its world position (null detaches it).</summary>
    public void SetParent(Transform parent)
    {
        transform.SetParent(parent, true);
    }

    /// <summary>
    /// Fades the effect in multiplayer by the player's options: a party member's (showType 0)
    /// unless PartyMemberFX is off, the local player's own (showType 1) only when MyFX is on.
    /// </summary>
    public void SetTransparentOnMultiplayer(bool value, int showType)
    {
        Initialize();
        if (animator2D == null)
        {
            return;
        }
        bool fade = value && showType >= 0;
        if (fade && OptionsBinding.Instance)
        {
            fade = showType == (int)EShowType.My
                ? OptionsBinding.Instance.Options.GetInt("MyFX", 0) != 0
                : OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1) != 0;
        }
        Color color = defaultColor;
        if (fade)
        {
            color.a *= transparentAlphaOnMultiplayer;
        }
        animator2D.SetColor(color);
    }
}
