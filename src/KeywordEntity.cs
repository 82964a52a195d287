/*
 * A ScriptableObject describing one keyword: its tag key, display color, localized visual text,
 * description, optional detail text and icon sprite. The text getters share one pattern: when
 * valueConvertObject is set, every IKeywordValueConvertible component on it yields keyword/value
 * pairs, which Loc.Convert substitutes into the localized string. Convert and Convert_leftIcon
 * build the rich-text form used by KeywordDatabase.Convert and by Name. They wrap the visual text
 * in a color tag and add a TextMeshPro sprite tag for the icon. Name and Context give the
 * converted text and the description.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;
using TMPro;
using System.Linq;

/// <summary>
/// Entity of keyword.
/// </summary>
[Serializable, CreateAssetMenu(fileName = "New Keyword", menuName = "Keyword")]
public class KeywordEntity : ScriptableObject, ITooltip
{
    /// <summary>
    /// Template for Convert, where #hash becomes the hex color and #string the visual text. With
    /// red text, "&lt;color=##hash&gt;#string&lt;/color&gt;" yields
    /// "&lt;color=#FF0000&gt;Burn&lt;/color&gt;", because ColorUtility.ToHtmlStringRGB gives six
    /// hex digits without alpha.
    /// </summary>
    static string _color = "<color=##hash>#string</color>";
    static string _hash = "#hash";
    static string _string = "#string";
    /// <summary>
    /// TextMeshPro sprite tag that uses the sprite asset named Keyword. #SpriteName is replaced by
    /// the name of keywordImage, which selects the sprite.
    /// </summary>
    static string _sprite = "<sprite=\"Keyword\" name=#SpriteName>";
    static string _spriteName = "#SpriteName";

    /// <summary>
    /// ID of keyword.
    /// <tag=keyword>로 참조됨.
    /// </summary>
    public string keyword = "";

    /// <summary>
    /// 주어진 키워드와 연관된 자세한 설명 엔티티 배열
    /// </summary>
    public KeywordEntity[] connectedDetailEntities = new KeywordEntity[0];

    /// <summary>
    /// Display details about the keyword?
    /// </summary>
    [Header("Display Details")]
    public bool displayDetails;
    public Color textColor = Color.white;
    public LocalizedString visualText = new LocalizedString();
    public bool needParseValueOnVisualText;

    [Header("Information")]
    public LocalizedString description = new LocalizedString();
    public LocalizedString detailedValue = new LocalizedString();
    [Header("Information")]
    public Sprite keywordImage;
    public Sprite bigKeywordSprite;
    /// <summary>
    /// Optional object whose IKeywordValueConvertible components supply the values that are
    /// substituted into the description and the visual text.
    /// </summary>
    public GameObject valueConvertObject;

    [Header("Resource")]
    public GameObject resourcePrefab;

    public string Name => Convert();
    public string Context => this.GetDiscription();

    public string GetRawDescription()
    {
        if (valueConvertObject != null)
        {
            List<Loc.KeywordValue> keywordValues = new List<Loc.KeywordValue>();

            // Pairs are gathered in component order, then in the order each ConvertValue yields
            // them, and Loc.Convert applies them in that order.
            var keywordValuesConvertibles = valueConvertObject.GetComponents<IKeywordValueConvertible>();
            foreach (var keywordValueConvertible in keywordValuesConvertibles)
            {
                foreach (var converted in keywordValueConvertible.ConvertValue())
                {
                    keywordValues.Add(new Loc.KeywordValue(converted.Item1, converted.Item2));
                }
            }

            // Same substitution as GetDiscription, but josa is false, so Korean particle rewriting
            // is skipped.
            return Loc.Convert(description.ToString(), keywordValues, false);
        }
        else
        {
            return description.ToString();
        }
        
    }

    private string GetDiscription()
    {
        if (valueConvertObject != null)
        {
            List<Loc.KeywordValue> keywordValues = new List<Loc.KeywordValue>();
            var keywordValuesConvertibles = valueConvertObject.GetComponents<IKeywordValueConvertible>();
            foreach (var keywordValueConvertible in keywordValuesConvertibles)
            {
                foreach (var converted in keywordValueConvertible.ConvertValue())
                {
                    keywordValues.Add(new Loc.KeywordValue(converted.Item1, converted.Item2));
                }
            }

            return Loc.Convert(description.ToString(), keywordValues);
        }
        else
        {
            return description.ToString();
        }
    }

    public string GetVisualText()
    {
        if (valueConvertObject != null)
        {
            List<Loc.KeywordValue> keywordValues = new List<Loc.KeywordValue>();
            var keywordValuesConvertibles = valueConvertObject.GetComponents<IKeywordValueConvertible>();
            foreach (var keywordValueConvertible in keywordValuesConvertibles)
            {
                foreach (var converted in keywordValueConvertible.ConvertValue())
                {
                    keywordValues.Add(new Loc.KeywordValue(converted.Item1, converted.Item2));
                }
            }

            return Loc.Convert(visualText.ToString(), keywordValues);
        }
        else
        {
            return visualText.ToString();
        }
    }

    public string GetDescription(bool containDetailedValue, Loc.KeywordValue[] keywords)
    {
        // Without containDetailedValue, or when detailedValue has no key, the result is the plain
        // description.
        if (!containDetailedValue)
        {
            return this.GetDiscription();
        }
        // detailedValue가 있다면
        if (!String.IsNullOrEmpty(detailedValue.key))
        {
            if (keywords != null)
            {
                // Appends a blank line and the detail text inside a fixed color tag. The keywords
                // argument, not valueConvertObject, fills its placeholders, and this params
                // overload always applies Korean particle handling.
                return this.GetDiscription() + "\n\n<color=#D9C186FF>" + Loc.Convert(detailedValue.ToString(), keywords) + "</color>";
            }
            else
            {
                return this.GetDiscription() + "\n\n<color=#D9C186FF>" + detailedValue.ToString() + "</color>";
            }
        }
        else
        {
            return this.GetDiscription();
        }
       
    }

    public string Convert(bool useColor = true, bool useSprite = true)
    {
        StringBuilder sb = new StringBuilder();
        if (useColor)
        {
            // The hex color is substituted before the visual text, so a '#hash' inside the text
            // itself is left alone.
            sb.Append(_color);
            sb.Replace(_hash, ColorUtility.ToHtmlStringRGB(textColor));
            sb.Replace(_string, this.GetVisualText());
        }
        else
        {
            sb.Append(GetVisualText());
        }
       
        if (useSprite)
        {
            // The icon goes after the text; Convert_leftIcon puts it before.
            sb.Append(this.GetIcon());
        }
        return sb.ToString();
    }

    public string GetIcon()
    {
        StringBuilder sb = new StringBuilder();
        // Without keywordImage the icon is an empty string, so callers can append it
        // unconditionally.
        if (this.keywordImage != null)
        {
            sb.Append(_sprite);
            sb.Replace(_spriteName, this.keywordImage.name);
        }
        return sb.ToString();
    }

    public string Convert_leftIcon(bool useColor = true)
    {
        StringBuilder sb = new StringBuilder();
        if (this.keywordImage != null)
        {
            sb.Append(this.GetIcon());
        }
        if (useColor)
        {
            sb.Append(_color);
            sb.Replace(_hash, ColorUtility.ToHtmlStringRGB(textColor));
            sb.Replace(_string, this.GetVisualText());
        }
        else
        {
            sb.Append(GetVisualText());
        }
        return sb.ToString();
    }

}
