/*
 * Tracks a combo count for one networked unit avatar and applies the status effects whose
 * combo-count thresholds have been reached, then removes them again. SetAvatar must run first.
 * After that, Enable and Disable alternate, and ClearAvatar disables the effect if needed before
 * it releases the avatar. Enable creates one status instance per configured status string at each
 * reached threshold and keeps them in a private list, which Disable empties after removing each
 * status. The text helpers read the same threshold data to build display strings, and subclasses
 * hook in through the protected virtual On methods.
 */
using Cysharp.Threading.Tasks;
using Mirror;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ComboEffectBase : NetworkBehaviour
{
    /// <summary>
    /// One threshold: each string in status is turned into a status entity by
    /// StatusDatabase.CreateStatusEntity once the combo count is at least comboCount.
    /// </summary>
    [Serializable]
    public class ComboStat
    {
        public int comboCount = 2;
        public string[] status = new string[] { "DEFENSE/10" };
    }

    [SyncVar] public bool isPlayerCombo;

    [SyncVar] public string categoryName = "";
    [SyncVar] public UnitAvatar avatar;
    public UnitAvatar Networkavatar { get => avatar; set => avatar = value; }
    [SyncVar] public int comboCount;
    [SyncVar] public int lastAppliedComboEffectCount;
    [SyncVar] public bool isEnabled;

    public LocalizedString defaultEffect = new LocalizedString("ComboEffect_Xxx");

    /// <summary>
    /// Holds every status applied by Enable so that Disable can remove each one; it is empty
    /// whenever the effect is disabled.
    /// </summary>
    List<StatusInstance> statusInstances = new List<StatusInstance>();

    public ComboStat[] addStatByCombo = new ComboStat[0];

    public virtual IActiveCasting[] RequestActiveCastingSkills()
    {
        return null;
    }

    public string GetDefaultEffectString()
    {
        Loc.KeywordValue[] keywordValues = BuildDefaultEffectKeyword();
        if (keywordValues != null)
        {
            return KeywordDatabase.Convert(Loc.Convert(defaultEffect.ToString(), keywordValues), false, false);
        }
        return KeywordDatabase.Convert(defaultEffect.ToString(), false, false);
    }

    public virtual Loc.KeywordValue[] BuildDefaultEffectKeyword()
    {
        return null;
    }

    /// <summary>
    /// A SortedDictionary yields the thresholds in ascending order, and elements with the same
    /// comboCount share one list; for example, two ComboStat entries at count 2 produce a single
    /// key 2 holding both effect names.
    /// </summary>
    public SortedDictionary<int, List<string>> BuildEffectData(UnitAvatar avatar, bool useColor = false, bool useSprite = false)
    {
        var data = RequestComboData(avatar);
        var result = new SortedDictionary<int, List<string>>();
        foreach (var item in data)
        {
            if (!result.ContainsKey(item.comboCount))
            {
                result.Add(item.comboCount, new List<string>());
            }
            result[item.comboCount].Add(KeywordDatabase.Convert(item.effectName, useColor, useSprite));
        }
        return result;
    }

    public string BuildEffectText(UnitAvatar avatar, int comboCount)
    {
        var sb = new StringBuilder();
        var data = BuildEffectData(avatar);
        foreach (var kv in data)
        {
            // Thresholds already reached print plainly; with comboCount 3 and keys 2 and 4, the
            // (2) line is normal and the (4) line is grey.
            if (comboCount >= kv.Key)
            {
                sb.AppendLine($"({kv.Key}) {string.Join(", ", kv.Value).TrimEnd()}");
            }
            else
            {
                sb.AppendLine($"<color=grey>({kv.Key}) {string.Join(", ", kv.Value).TrimEnd()}</color>");
            }
        }
        return sb.ToString().TrimEnd();
    }

    public List<ComboEffectElement> RequestComboData(UnitAvatar avatar)
    {
        var result = new List<ComboEffectElement>();

        foreach (var item in addStatByCombo)
        {
            foreach (var statusConverted in item.status)
            {
                var status = StatusDatabase.CreateStatusEntity(statusConverted);
                result.Add(new ComboEffectElement
                {
                    comboCount = item.comboCount,
                    effectName = status.ToString(false, false, false, false)
                });
            }
        }

        // Subclasses may append their own elements after the configured thresholds.
        OnRequestComboData(avatar, result);
        return result;
    }

    protected virtual void OnRequestComboData(UnitAvatar avatar, List<ComboEffectElement> elements)
    {

    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Debug.Log($"ComboEffectBase : OnStartServer");
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        Debug.Log($"ComboEffectBase : OnStopServer");
    }

    /// <summary>
    /// Refuses to replace an existing avatar, so ClearAvatar must run between two avatars.
    /// </summary>
    public void SetAvatar(string categoryName, UnitAvatar avatar)
    {
        if (this.avatar != null)
        {
            Debug.LogError("Avatar is already set");
            return;
        }

        isPlayerCombo = avatar is PlayerAvatar;

        this.categoryName = categoryName;
        this.avatar = avatar;
        this.comboCount = 0;
    }

    public void ClearAvatar()
    {
        if (this.avatar == null)
        {
            Debug.LogError("Avatar is already cleared");
            return;
        }

        // Disabling before the avatar is cleared lets each status be removed from the avatar it
        // was applied to.
        if (isEnabled)
        {
            Debug.Log($"ComboEffectBase : ClearAvatar, Disable");
            Disable();
        }

        this.avatar = null;
        this.comboCount = 0;
    }

    /// <summary>
    /// Returns Changed_NewEffectEnabled if the subclass reports a count above
    /// lastAppliedComboEffectCount or any reached threshold lies above it. For example, with
    /// thresholds 2 and 4, a last applied count of 2 and comboCount 4, only threshold 4 counts as
    /// new, the applied count becomes 4, and the result is Changed_NewEffectEnabled.
    /// </summary>
    public virtual EComboEnableResult Enable(int comboCount, out int appliedComboEffectCount)
    {
        if (isEnabled)
        {
            Debug.LogError("Combo Effect is already enabled");
            // A repeated Enable changes nothing and reports the previous applied count.
            appliedComboEffectCount = this.lastAppliedComboEffectCount;
            return EComboEnableResult.None;
        }

        var newEffectCount = 0;
        var oldComboCount = this.comboCount;
        this.comboCount = comboCount;
        // oldComboCount is the count from the previous Enable, or 0 after SetAvatar or
        // ClearAvatar.
        appliedComboEffectCount = OnEnableEffect(comboCount, oldComboCount);
        if (appliedComboEffectCount > lastAppliedComboEffectCount)
        {
            newEffectCount++;
        }
        isEnabled = true;
        foreach (var item in addStatByCombo)
        {
            if (item.comboCount > comboCount)
            {
                continue;
            }
            if (item.comboCount > lastAppliedComboEffectCount)
            {
                newEffectCount++;
            }
            // The applied count ends as the larger of the subclass value and the highest threshold
            // reached.
            appliedComboEffectCount = Mathf.Max(appliedComboEffectCount, item.comboCount);
            foreach (var statusConverted in item.status)
            {
                var status = StatusDatabase.CreateStatusEntity(statusConverted);
                status.SetTarget(this.avatar);
                status.ApplyStatus(false);
                statusInstances.Add(status);
            }
        }
        // Kept across Disable so the next Enable counts only thresholds above this value as new.
        lastAppliedComboEffectCount = appliedComboEffectCount;
        if (newEffectCount <= 0)
        {
            return EComboEnableResult.None;
        }
        return EComboEnableResult.Changed_NewEffectEnabled;
    }

    protected virtual int OnEnableEffect(int comboCount, int oldComboCount)
    {
        return 0;
    }

    public void Disable()
    {
        if (!isEnabled)
        {
            Debug.LogError("Combo Effect is not enabled");
            return;
        }

        // isEnabled is cleared before the subclass hook and the status removal run.
        isEnabled = false;

        OnDisableEffect();

        foreach (var status in statusInstances)
        {
            status.RemoveStatus();
            status.ClearTarget();
        }
        statusInstances.Clear();
    }

    protected virtual void OnDisableEffect()
    {

    }

    public void SetHighlightUI(bool isHighlight)
    {
        OnSetHighlightUI(isHighlight);
    }

    protected virtual void OnSetHighlightUI(bool isHighlight)
    {

    }
}
