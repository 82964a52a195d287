/*
 * Keeps a GameObject on the Unity layer that matches its state and height. Awake caches the
 * rendering metadata that supplies the height, Start sets the layer before the first frame, and
 * LateUpdate reapplies it every frame so height changes take effect. Corpse and hidden states take
 * their own layers whatever the height.
 */
using UnityEngine;

public class TopdownObject : MonoBehaviour
{
    public enum EHiddenType
    {
        None,
        Corpse,
        Hidden
    }

    public EHiddenType hiddenType;

    public TopdownActorRenderingMetadata TopdownActor { get; private set; }

    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    void Start()
    {
        this.SetAirLayer();
    }

    void LateUpdate()
    {
        this.SetAirLayer();
    }

    void SetAirLayer()
    {
        if(hiddenType == EHiddenType.Corpse)
        {
            SetLayer(CombatManager.TopdownCorpseLayer);
            return;
        }
        else if(hiddenType == EHiddenType.Hidden)
        {
            SetLayer(CombatManager.TopdownHiddenLayer);
            return;
        }

        float pos = TopdownActor.YPos;
        // Upper bounds are inclusive: 0.5 stays on 1F, 1.2 lands on 2F, and anything above 2 goes
        // to 3F.
        if (pos <= 0.5f)
        {
            this.SetLayer(CombatManager.Topdown1FLayer);
            return;
        }
        else if (pos <= 1f)
        {
            this.SetLayer(CombatManager.Topdown1HalfFLayer);
            return;
        }
        else if (pos <= 1.5f)
        {
            this.SetLayer(CombatManager.Topdown2FLayer);
            return;
        }
        else if (pos <= 2f)
        {
            this.SetLayer(CombatManager.Topdown2HalfFLayer);
            return;
        }
        this.SetLayer(CombatManager.Topdown3FLayer);
    }

    void SetLayer(int layer)
    {
        // Writes the layer only when it changes.
        if (this.gameObject.layer != layer)
        {
            this.gameObject.layer = layer;
        }
    }
}
