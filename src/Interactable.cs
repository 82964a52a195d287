/*
 * Marks an object that an InteractableChecker picks up when their 2D triggers overlap on the
 * InteractableChecker layer. The checker queries IsInteractable, Height and the description, then
 * calls the highlight, start, stop and Interactive methods. Each of these forwards to an event, so
 * other components can react without subclassing. Interactive runs through a short coroutine that
 * fires DoInteraction and then OnInteraction, and a flag stops a second call from queuing another
 * run meanwhile.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    public enum EInteractionType
    {
        Normal,
        Delayed,
        NoAction
    }

    public bool hideGuide;

    [Header("Interaction Type")]
    public EInteractionType interactionType;

    public int interactOrder;

    [Header("Interaction Text")]
    public LocalizedString interactionDescription = new LocalizedString("");

    public float delayTime = 1f;

    [Header("Glyph Height")]
    public bool applyCustomHeight;

    public float customHeight = 1f;

    /// <summary>
    /// True while InteractiveCoroutine is pending; cleared when it fires or when the component is
    /// disabled.
    /// </summary>
    private bool coroutine;

    [Header("Event")]
    public UnityEvent<GameObject> DoInteraction = new UnityEvent<GameObject>();

    public event Func<bool> CheckInteractable;

    /// <summary>
    /// CheckInteractable is a multicast Func, so only the last subscriber's return value decides;
    /// the result is also false whenever this component is disabled.
    /// </summary>
    public virtual bool IsInteractable(GameObject actor)
    {
        bool result = true;
        if (this.CheckInteractable != null)
        {
            result = this.CheckInteractable();
        }
        return result && base.enabled;
    }

    public virtual LocalizedString InteractionDescription
    {
        get
        {
            return this.interactionDescription;
        }
    }

    public virtual float GetDelayTime()
    {
        return this.delayTime;
    }

    /// <summary>
    /// Vertical glyph offset: customHeight when applyCustomHeight is set, otherwise the rendering
    /// metadata's size.y, otherwise 0.
    /// </summary>
    public float Height
    {
        get
        {
            if (this.applyCustomHeight)
            {
                return this.customHeight;
            }
            if ((bool)this.TopdownActor)
            {
                return this.TopdownActor.size.y;
            }
            return 0f;
        }
    }

    public TopdownActorRenderingMetadata TopdownActor
    {
        get;
        private set;
    }

    public event Action<GameObject> OnInteraction;

    public event Func<string> InteractionString;

    public event Action OnInteractionHighlighted;

    public event Action OnInteractionDisabled;

    public event Action<Interactable> OnDisabled;

    public event Action<float> OnInteractionStart;

    public event Action OnInteractionStop;


    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(base.transform.position + new Vector3(0f, Height), 0.2f);
    }

    /// <summary>
    /// Caches the metadata that Height reads, so subclass Awake overrides must call this base.
    /// </summary>
    protected virtual void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("InteractableChecker"))
        {
            collision.GetComponent<InteractableChecker>().AddInteractable(this);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("InteractableChecker"))
        {
            collision.GetComponent<InteractableChecker>().RemoveInteractable(this);
        }
    }

    private void OnDisable()
    {
        // Lets checkers holding this object drop it, and resetting the flag allows a new
        // Interactive call after the component is re-enabled.
        this.OnDisabled?.Invoke(this);
        this.coroutine = false;
    }

    public virtual void Interactive(GameObject actor)
    {
        if (!this.coroutine)
        {
            this.coroutine = true;
            base.StartCoroutine(this.InteractiveCoroutine(actor));
        }
    }

    private IEnumerator InteractiveCoroutine(GameObject actor)
    {
        yield return new WaitForSeconds(0.1f);
        // The flag is cleared before the events fire, so a handler may call Interactive again.
        this.coroutine = false;
        DoInteraction?.Invoke(actor);
        OnInteraction?.Invoke(actor);
        yield break;
    }

    /// <summary>
    /// A subscribed InteractionString delegate takes precedence over the localized description;
    /// with several subscribers, only the last one's string is returned.
    /// </summary>
    public string GetInteractionString()
    {
        if (this.InteractionString != null)
        {
            return this.InteractionString();
        }
        return this.InteractionDescription.ToString();
    }

    public virtual void InteractionHighlighted()
    {
        if (this.OnInteractionHighlighted != null)
        {
            this.OnInteractionHighlighted();
        }
    }

    public virtual void InteractionDisabled()
    {
        if (this.OnInteractionDisabled != null)
        {
            this.OnInteractionDisabled();
        }
    }

    public virtual void InteractionStart(GameObject actor)
    {
        if (this.OnInteractionStart != null)
        {
            // Listeners receive the delayTime field as the expected hold duration.
            this.OnInteractionStart(this.delayTime);
        }
    }

    public virtual void InteractionStop(GameObject actor)
    {
        if (this.OnInteractionStop != null)
        {
            this.OnInteractionStop();
        }
    }

    public void DestroySelf()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
