/*
 * Base class for charms used as an active skill, for example from a quick slot. Its description
 * line shows a cooldown through a TIME keyword. FireCasting checks the avatar and the effect state
 * locally, then runs FireCastingServer on the server, sending a command first when called from a
 * client. Subclasses provide the cooldown values and the server-side behavior.
 */
using UnityEngine;
using Mirror;
using System.Text;
using UnityEngine.UI;

public class Charm_Active : Charm_StatusInstance, IActiveCasting
{
    public bool autoBindQuickSlotClientside { get; set; } = true;

    public LocalizedString activeText = new LocalizedString("CharmActive_Effect");
    public Sprite activeIcon;

    protected override void AppendElementalString(StringBuilder builder, string bullet, string endl, int level, int virtualLevelOffset, bool showAllLevel)
    {
        var values = BuildActiveKeywords(level, virtualLevelOffset);

        builder.Append(bullet);
        builder.Append(Loc.Convert(activeText.ToString(), values));
        builder.AppendLine(endl);
    }

    protected virtual Loc.KeywordValue[] BuildActiveKeywords(int level, int virtualLevelOffset)
    {
        // Example: a cooldown of 7.5 is shown as "7.5", and 8 as "8".
        float cd = GetCooldownTime(out bool changeByLevel, level, virtualLevelOffset);

        // The positive colour is only used when the cooldown value depends on the level.
        if (changeByLevel)
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("TIME", cd.ToString("0.#"), GetPositiveColor(virtualLevelOffset))
            };
        else
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("TIME", cd.ToString("0.#"))
            };
    }

    /// <summary>
    /// Returns 0 and reports no level dependence unless a subclass overrides it.
    /// </summary>
    public virtual float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = false;
        return 0f;
    }

    public virtual float GetCooldownRatio()
    {
        return 0f;
    }

    public EActiveType ActiveType => EActiveType.Charm;

    public virtual void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        if (NetworkAvatar == null || NetworkAvatar.IsDead) return;

        // The message is shown on the calling machine, and the cast is dropped before any network
        // call.
        if (!IsEffectEnabled)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.@_(string.Format("SystemMessage_UseSkill{0}", ECanUseSkillResult.Failed_Common)), 2.5f, false);
            return;
        }

        // The server runs the cast directly, and clients go through the command.
        if (!isServer) CmdFireCasting(aimedPosition, aimedTarget);
        else FireCastingServer(aimedPosition, aimedTarget);
    }
    [Command]
    private void CmdFireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        FireCastingServer(aimedPosition, aimedTarget);
    }

    /// <summary>
    /// Empty by default; subclasses put the server-side effect of the cast here.
    /// </summary>
    protected virtual void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {

    }



    public string GetNameString()
    {
        if (Item != null && Item.Entity != null) return Item.Entity.Name;
        return "";
    }

    public string GetEffectString()
    {
        return "";
    }

    public string GetEffectHeaderString()
    {
        return "";
    }

    public string GetEffectValueString()
    {
        return "";
    }

    public Sprite GetIcon()
    {
        // Uses the custom active icon first, then the item's icon, and otherwise returns null.
        if (activeIcon != null) return activeIcon;
        if (Item != null && Item.Entity != null) return Item.Entity.icon;
        return null;
    }
}
