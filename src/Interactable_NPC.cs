/*
 * Turns a unit into an interactable that talks with friendly actors and shows a selection panel
 * while highlighted. It relies on the UnitAvatar and UnitAI_NewBasic components on the same
 * object, which are fetched in Awake.
 */
using UnityEngine;

public class Interactable_NPC : Interactable
{
    [Header("Loot")]
    public LocalizedString lootInteractionDescription = new LocalizedString("Interaction_Loot");

    private UnitAvatar Avatar;

    private UnitAI_NewBasic AI;

    protected override void Awake()
    {
        base.Awake();
        this.Avatar = base.GetComponent<UnitAvatar>();
        this.AI = base.GetComponent<UnitAI_NewBasic>();
    }

    public override void InteractionHighlighted()
    {
        base.InteractionHighlighted();
        if (!this.AI)
        {
            return;
        }
        // The panel opens only for a living unit with a role name.
        if (!string.IsNullOrEmpty(this.AI.roleName) && !this.Avatar.IsDead)
        {
            UI_SingleUnitSelectionInformation element = UIManager.Instance.GetElement<UI_SingleUnitSelectionInformation>();
            element.SetCharacter(this.AI);
            element.Open();
        }
    }

    public override void InteractionDisabled()
    {
        base.InteractionDisabled();
        UIManager.Instance.GetElement<UI_SingleUnitSelectionInformation>().Close();
    }

    /// <summary>
    /// Replaces the base check entirely, so CheckInteractable subscribers and the enabled flag are
    /// not consulted here; an actor without a UnitAvatar is rejected.
    /// </summary>
    public override bool IsInteractable(GameObject actor)
    {
        UnitAvatar component = actor.GetComponent<UnitAvatar>();
        if (!component)
        {
            return false;
        }
        return !Avatar.IsDead && !string.IsNullOrEmpty(AI.roleName) && !Avatar.IsInBattle && !component.IsInBattle && AI.CanTalk;
    }

    public override void Interactive(GameObject actor)
    {
        // The base coroutine still fires the events for any actor, while the talk or message below
        // runs at once and only for the camera's observer.
        base.Interactive(actor);
        if (GameCamera.Instance.Observer.gameObject != actor)
        {
            return;
        }
        UnitAvatar component = actor.GetComponent<UnitAvatar>();
        if (!Avatar.IsDead)
        {
            if (AI.GetRelation(component) != ERelationBehaviour.Friendly)
            {
                // Random.Range with int bounds excludes the maximum, giving 0 or 1, so each
                // message appears half the time.
                if (Random.Range(0, 2) == 0)
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._("SystemMessage_Npc_NonFriendly_0"), 3f, false);
                }
                else
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc._("SystemMessage_Npc_NonFriendly_1"), 3f, false);
                }
            }
            else
            {
                this.AI.Talk(component);
            }
        }
    }
}
