/*
 * Fills the hard-mode info panel each time it opens. It writes the current point total, then one
 * bulleted, keyword-converted line for each entry in hardModeShardLevels whose shard the database
 * finds. In each line EFFECT becomes "-" at level 0, or otherwise the yellow effect for that
 * level.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class UI_HardModeInfoPanel : UIBase
{
  public TextMeshProUGUI hardModeStageText;
  public TextMeshProUGUI hardModeEffectText;

  public override void OnOpened()
  {
    hardModeStageText.text = $"{DungeonManager.Instance.CalculateCurrentHardModePoints()}";

    StringBuilder s = new StringBuilder();
    foreach (var info in DungeonManager.Instance.hardModeShardLevels)
    {
      var shardInfo = HardModeDatebase.Find(info.Key);
      if (shardInfo != null)
      {
        // For this shard the per-level value picks a rarity name instead of being printed: 2 gives
        // Common, any other value gives Uncommon. At level 0, t is clamped so entry 0 is read.
        if( shardInfo.shardKey == "WEAKBOSSTABLET")
        {
          int t = info.Value - 1;
          if (t < 0) t = 0;
          if (shardInfo.effectPerLevel[t] == 2)
          {
            s.AppendLine("- " + KeywordDatabase.Convert(shardInfo.aDescription.ToString().Convert("EFFECT", info.Value == 0 ? "-" : $"<color=yellow>{ItemDatabase.GetItemRarityName(EItemRarity.Common)}</color>"), true, true));
          }
          else
          {
            s.AppendLine("- " + KeywordDatabase.Convert(shardInfo.aDescription.ToString().Convert("EFFECT", info.Value == 0 ? "-" : $"<color=yellow>{ItemDatabase.GetItemRarityName(EItemRarity.Uncommon)}</color>"), true, true));
          }
        }
        else
        {            
            s.AppendLine("- " + KeywordDatabase.Convert(shardInfo.aDescription.ToString().Convert("EFFECT", info.Value == 0 ? "-" : $"<color=yellow>{shardInfo.effectPerLevel[info.Value - 1]}</color>"), true, true));
        }
      }
    }
    hardModeEffectText.text = s.ToString();
  }
}
