/*
 * A stat row that shows one value read from the stats hooker and opens a keyword tooltip when
 * selected. The value's sign picks its color, with alternate colors in colorblind mode. Subclasses
 * can override GetStatValue and GetKeywords to change the shown value and the values put into the
 * tooltip description. Showing is cleared on deselect and on disable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UI_StatusTooltipOpener : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public string statHookID = "";
    public string statKeyword = "";

    public bool applySignColor = true;
    private RectTransform _rectTransform;
    public RectTransform overrideTooltipTransform;

    public TextMeshProUGUI statusValueText;

    protected AvatarStatsHooker hooker;

    private KeywordEntity keyword;

    /// <summary>
    /// Looked up once and cached on first access.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            return _rectTransform;
        }
    }

    public bool Showing { get; set; }

    public UI_BaseTooltip LastTooltip { get; set; }

    /// <summary>
    /// Stores the hooker and redraws the value straight away.
    /// </summary>
    public void SetAvatar(AvatarStatsHooker hooker)
    {
        this.hooker = hooker;
        UpdateStats();
    }

    private void Start()
    {
        // Keeps a keyword that is already set and otherwise looks it up from statKeyword; until
        // Start runs, selecting the row opens no tooltip.
        if (keyword)
            return;
        keyword = KeywordDatabase.GetEntity(statKeyword);
    }

    /// <summary>
    /// Default value source: the hooker's formatted value for statHookID, with its sign.
    /// </summary>
    protected virtual string GetStatValue(out AvatarStatsHooker.EStatValueSign sign)
    {
        return hooker.HookStat(statHookID, out sign);
    }

    public void UpdateStats()
    {
        // Colorblind mode counts as on only when the options object exists and ColorblindMode is
        // 1.
        bool isColorblind = OptionsBinding.Instance && OptionsBinding.Instance.Options != null &&
                            OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 1;

        if (hooker)
        {
            string valueStr = GetStatValue(out AvatarStatsHooker.EStatValueSign sign);

            // Positive and negative values get their own colors; any other sign is drawn white.
            // With applySignColor off, the text color is left alone.
            if (applySignColor)
            {
                Color statusColor = Color.white;

                switch (sign)
                {
                    case AvatarStatsHooker.EStatValueSign.Positive:
                        statusColor = !isColorblind ? Color.green : new Color(0.058823615f, 0.5764706f, 1f, 1f);
                        break;
                    case AvatarStatsHooker.EStatValueSign.Negative:
                        statusColor = !isColorblind ? Color.red : new Color(0.9726148f, 0.9568675f, 0.06666666f, 1f);
                        break;
                }

                statusValueText.color = statusColor;
            }

            statusValueText.text = valueStr;
            return;
        }

        // With no hooker connected, the row shows "-".
        statusValueText.text = "-";
    }

    private void OnDisable()
    {
        Showing = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!keyword)
            return;

        Loc.KeywordValue[] keywords = GetKeywords();
        // The tooltip title is the keyword's name, and its description is filled with the values
        // from GetKeywords.
        SimpleTooltipObject obj = new SimpleTooltipObject(KeywordDatabase.Convert(keyword.Name, false, true),
            KeywordDatabase.Convert(keyword.GetDescription(true, keywords), false, true));
        // The tooltip is anchored at overrideTooltipTransform when one is set, otherwise at this
        // row, offset by half the anchor's size.
        if (overrideTooltipTransform)
        {
            UIManager.Instance.GetElement<UI_CommonTooltip>()
                .Open(this, overrideTooltipTransform, overrideTooltipTransform.sizeDelta * 0.5f, obj);
        }
        else
        {
            UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, rectTransform.sizeDelta * 0.5f,
                obj);
        }
    }

    /// <summary>
    /// Returns the named values placed into the keyword description for the known stat IDs; any
    /// other ID returns null.
    /// </summary>
    protected virtual Loc.KeywordValue[] GetKeywords()
    {
        if (statHookID == "HP")
        {
            return new[]
            {
                new Loc.KeywordValue("MAX_HP", hooker.HookStat("MAX_HP", out var _)),
                new Loc.KeywordValue("FINAL_HP", (hooker.HookStat("FINAL_HP", out var _)))
            };
        }
        else if (statHookID == "MP")
        {
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("MAX_MP", hooker.HookStat("MAX_MP", out var _)),
                new Loc.KeywordValue("RESERVED_MP", (hooker.HookStat("RESERVED_MP", out var _))),
                new Loc.KeywordValue("FINAL_MP", (hooker.HookStat("FINAL_MP", out var _)))
            };
        }
        else if (statHookID == "DEFENSE")
        {
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("DAMAGE_REDUCTION", hooker.HookStat("DAMAGE_REDUCTION", out var _)),
            };
        }
        else if (statHookID == "LUCK")
        {
            // Adds a "+" in front of the value unless the hooker marks it negative; for example,
            // "15" with a positive sign becomes "+15".
            string hookValue = hooker.HookStat("MAGICCHANCE", out var sign);
            string prefix = sign == AvatarStatsHooker.EStatValueSign.Negative ? "" : "+";
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("MAGICCHANCE", prefix + hookValue)
            };
        }
        else if (statHookID == "EVASION")
        {
            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("EVASION_PERCENT", hooker.HookStat("EVASION_PERCENT", out var _)),
            };
        }

        return null;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }
}
