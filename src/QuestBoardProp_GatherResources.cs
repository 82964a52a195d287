/*
 * Runs a networked quest board that counts once toward the floor's gather objective. Interaction
 * on any client sends a command. If the board is not yet gathered and has a floor generator, the
 * server adds quest progress and sets isGathered. The sync hook then swaps sprites, hides the
 * extra props, plays the sound, and disables the interactable and the guide object.
 */
using System;
using Mirror;
using UnityEngine;


public class QuestBoardProp_GatherResources : NetworkBehaviour, IFloorProp
{
    [Serializable]
    public class SpriteState
    {
        public SpriteRenderer spriteRenderer;
        public Sprite normalSprite;
        public Sprite gatheredSprite;
    }

    public Interactable interactable;
    public GameObject guideObject;

    [SyncVar]
    public FloorGenerator floorGenerator;

    [SyncVar(hook = nameof(OnIsGatheredChanged))]
    public bool isGathered;
    public bool NetworkisGathered { get => isGathered; set => GeneratedSyncVarSetter(value, ref isGathered, 2uL, OnIsGatheredChanged); }

    [UnityEngine.SerializeField]
    private SpriteState[] spriteStates = new SpriteState[0];

    [UnityEngine.SerializeField]
    private GameObject[] props = new GameObject[0];
    [UnityEngine.SerializeField]
    private FMODUnity.StudioEventEmitter soundEventEmitter;

    /// <summary>
    /// Sets the synced reference on the server. Without it, interactions do nothing.
    /// </summary>
    public void SetFloorGeneratorServer(FloorGenerator floorGenerator)
    {
        this.floorGenerator = floorGenerator;
    }

    /// <summary>
    /// The sound plays only on the change to gathered. Interaction and the guide are turned off
    /// once gathered and on again otherwise.
    /// </summary>
    private void OnIsGatheredChanged(bool oldValue, bool newValue)
    {
        this.UpdateSprites(newValue);
        if (newValue == true && this.soundEventEmitter != null)
        {
            this.soundEventEmitter.Play();
        }
        if (this.interactable)
        {
            this.interactable.enabled = !newValue;
        }
        if (this.guideObject)
        {
            this.guideObject.SetActive(!newValue);
        }
    }

    private void UpdateSprites(bool gathered)
    {
        foreach (var state in this.spriteStates)
        {
            if (state.spriteRenderer != null)
            {
                state.spriteRenderer.sprite = gathered ? state.gatheredSprite : state.normalSprite;
            }
        }

        // Props are shown only in the ungathered state.
        foreach (var prop in this.props)
        {
            if (prop)
            {
                prop.SetActive(!gathered);
            }
        }
    }

    /// <summary>
    /// Start applies only the sprite and prop part of the current state.
    /// </summary>
    private void Start()
    {
        this.UpdateSprites(this.isGathered);
    }

    public void DoInteraction(GameObject actor)
    {
        this.CmdDoInteraction();
    }

    [Command(requiresAuthority = false)]
    private void CmdDoInteraction()
    {
        // Repeated commands from several clients return here, so progress is added once.
        if (this.isGathered)
        {
            return;
        }
        // With no generator set, nothing changes and the board stays ungathered.
        if (this.floorGenerator)
        {
            this.floorGenerator.AddQuestObjectiveProgress_GatherQuestProp();
            this.NetworkisGathered = true;
        }
    }
}
