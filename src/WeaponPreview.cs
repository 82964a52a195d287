/*
 * Holds a read-only snapshot of a weapon for display: its entity, quality, enhancement tier,
 * skill, unique effect, statuses and sub-actions. Status names become StatusInstance objects once
 * in the constructor, and the damage getters apply quality penalties each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

public class WeaponPreview : IWeapon, ITooltip
{
    private WeaponEntity entity;

    [Header("Quality")]
    int quality;
    [Header("Enhancement")]
    int enhancementTier;

    [Header("Minimum Damage")]
    float minimumDamage;
    [Header("Maximum Damage")]
    float maximumDamage;

    private readonly MicroActionInformation[] subActions;
    public WeaponSkill WeaponSkill { get; }
    public WeaponUniqueEffectInformation WeaponUniqueEffectInformation { get; }

    public WeaponEntity Entity => entity;

    public int Quality => quality;

    public int EnhancementTier => enhancementTier;

    /// <summary>
    /// Quality 50 or below halves the minimum, while the maximum is halved only at 20 or below. For
    /// example, stored 10–20 reads 5–20 at quality 30 and 5–10 at quality 15.
    /// </summary>
    public float MinimumDamage
    {
        get
        {
            if (quality <= 50)
                return minimumDamage * 0.5f;
            else
                return minimumDamage;
        }
    }

    public float MaximumDamage
    {
        get
        {
            if (quality <= 20)
                return maximumDamage * 0.5f;
            else
                return maximumDamage;
        }
    }

    public string Name
    {
        get
        {
            // An absent entity gives an empty name instead of an exception.
            if (!Entity)
                return "";
            return Entity.aName.ToString();
        }
    }

    public string Context
    {
        get
        {
            return "";
        }
    }




    readonly List<StatusInstance> status = new List<StatusInstance>();

    public WeaponPreview(WeaponEntity entity, int quality, int enhancementTier, WeaponSkill weaponSkill, WeaponUniqueEffectInformation uniqueEffect,
        IEnumerable<string> status, MicroActionInformation[] subActions)
    {
        this.entity = entity;
        this.quality = quality;
        this.enhancementTier = enhancementTier;
        this.subActions = subActions;

        this.WeaponSkill = weaponSkill;
        this.WeaponUniqueEffectInformation = uniqueEffect;
        // A null status list is accepted and leaves the preview with zero statuses.
        if (status != null)
            foreach (var item in status)
            {
                this.status.Add(StatusDatabase.CreateStatusEntity(item));
            }

    }
    public int StatusCount => status.Count;
    public StatusInstance GetStatus(int i)
    {
        // An out-of-range index returns null rather than throwing.
        if (i < 0 || i >= status.Count)
        {
            return null;
        }
        return status[i];
    }

    public int GetSubActionCount()
    {
        // A null sub-action array counts as zero actions, and GetSubAction then returns null for
        // any index.
        return subActions == null ? 0 : subActions.Length;
    }
    public MicroActionInformation GetSubAction(int idx)
    {
        return subActions == null ? null : subActions[idx];
    }

}
