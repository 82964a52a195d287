/*
 * Grants its owner a set of statuses while the miracle is held. When an owner is set, one status
 * is created, targeted and applied for each statInfo entry, and kept in statInstances at the same
 * index. DestroyInner undoes this by removing each status and clearing its target. GetEffectString
 * builds a colour-coded bulleted description from the same entries, or uses the base text when
 * autoGenerateEffectString is false.
 */
using System;
using System.Text;
using UnityEngine;

public class Miracle_StatusInstance : Miracle {
    [Serializable]
    public struct StatInfo {
        public EEffectType type;
        public string status;
    }
    public StatInfo[] statInfo = new StatInfo[0];
    public bool autoGenerateEffectString = true;
    private StatusInstance[] statInstances;

    protected override void SetOwnerInner(UnitAvatar owner) {
        base.SetOwnerInner(owner);
        // One slot per entry; an empty statInfo gives an empty array, so nothing is applied.
        statInstances = new StatusInstance[statInfo.Length];
        for (int i = 0; i < statInfo.Length; i++) {
            statInstances[i] = StatusDatabase.CreateStatusEntity(statInfo[i].status);
            statInstances[i].SetTarget(owner);
            statInstances[i].ApplyStatus(true);
        }
    }

    protected override void DestroyInner() {
        base.DestroyInner();
        for (int i = 0; i < statInstances.Length; i++) {
            // Skipping null slots keeps removal going past any entry that was never filled.
            if (statInstances[i] != null) {
                statInstances[i].RemoveStatus();
                statInstances[i].ClearTarget();
            }
        }
        // Dropping the array also stops these instances from being removed a second time.
        statInstances = null;
    }

    public override string GetEffectString() {
        if (autoGenerateEffectString) {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < statInfo.Length; i++) {
                string colorOpenString = "";
                string colorEndString = "";
                // Types other than these three get no colour tags.
                if (statInfo[i].type == EEffectType.Positive) {
                    colorOpenString = "<color=green>";
                    colorEndString = "</color>";
                }
                else if (statInfo[i].type == EEffectType.Negative) {
                    colorOpenString = "<color=red>";
                    colorEndString = "</color>";
                }
                else if (statInfo[i].type == EEffectType.Neutral) {
                    colorOpenString = "<color=yellow>";
                    colorEndString = "</color>";
                }
                // A separate status is created only for its text; it is never targeted or applied.
                StatusInstance statInstance = StatusDatabase.CreateStatusEntity(statInfo[i].status);
                builder.AppendLine("- " + colorOpenString + "<indent=10>" + KeywordDatabase.Convert(statInstance.ToString(false,false,true,false),false,true) + "</indent>" + colorEndString);
                // The base text is added after every entry line, so with two entries it appears
                // twice.
                string inheritInnerEffectString = base.GetEffectString();
                if (string.IsNullOrEmpty(inheritInnerEffectString)) continue;
                builder.AppendLine(inheritInnerEffectString);
            }
            // Trim removes the final newline that AppendLine leaves.
            return builder.ToString().Trim();
        }
        else {
            return base.GetEffectString();
        }
    }
}
