/*
 * Static localization helpers. _ looks up a key for the current language, and the Convert
 * overloads fill {keyword} placeholders, optionally wrapping each value in an RGBA color tag. When
 * the current language is Korean and the text contains '(', each overload then passes the text to
 * Myevan.Korean.ReplaceJosa for particle handling, unless its josa argument is false. KeywordValue
 * bundles one placeholder name, its replacement and an optional color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LocalizationManager.cs에 등록된 문자열이 있다면 해당 문자열을 불러옵니다.
/// 키워드 치환 기능이 있습니다. 매개변수에 키워드(318.ATTACK_02_DAMAGE)를 지정하면 해당 텍스트의 {318.ATTACK_02_DAMAGE}를 매개변수(int value)로 치환합니다.
/// int value는 오브젝트를 ToStirng한 값입니다.
/// </summary>
public static class Loc
{
    /// <summary>
    /// LocalizationManager.cs에 등록된 문자열이 있다면 해당 문자열을 불러옵니다.
    /// </summary>
    public static string _(string key)
    {
        var LocMgr = LocalizationManager.Instance;
        // Resolved on every call, so the result follows whatever language is current at that
        // moment.
        return LocMgr.GetText(LocMgr.CurrentLanguage, key);
    }

    /// <summary>
    /// 입력된 문자열 str의 keyword를 해당 value로 치환합니다. 
    /// 존재하지 않는 keyword를 입력해도 오류를 내뿜지 않습니다.
    /// </summary>
    public static string Convert(string str, string keyword, string convertValue, Color keywordColor)
    {
        // Contains tests the bare keyword, but only the braced form is replaced. E.g. keyword DMG,
        // value 12 and red turn "{DMG}" into "<color=#FF0000FF>12</color>", while a bare DMG stays
        // as it is.
        if (str.Contains(keyword))
        {
            str = str.Replace("{" + keyword + "}", "<color=#" + ColorUtility.ToHtmlStringRGBA(keywordColor) + ">" + convertValue + "</color>");
        }

        // 한글일 경우 조사 처리
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.Korean)
        {
            // Particle handling runs even when no placeholder was replaced, and only on text that
            // contains '('.
            if (str.Contains("("))
            {
                str = Myevan.Korean.ReplaceJosa(str);
            }

        }

        return str;
    }

    /// <summary>
    /// Extension form with plain replacement and no color; passing josa false skips particle
    /// handling.
    /// </summary>
    public static string Convert(this string str, string keyword, string convertValue, bool josa = true)
    {
        if (str.Contains(keyword))
        {
            str = str.Replace("{" + keyword + "}", $"{convertValue}");
        }

        // 한글일 경우 조사 처리
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.Korean && josa)
        {
            if (str.Contains("("))
            {
                str = Myevan.Korean.ReplaceJosa(str);
            }
        }

        return str;
    }

    public static string Convert(string str, List<KeywordValue> keywordValues, bool josa = true)
    {
        if (keywordValues != null)
        {
            // Entries are applied in list order, so a value that itself contains a later entry's
            // {placeholder} gets replaced again by that entry.
            foreach (var value in keywordValues)
            {
                if (str.Contains(value.keyword))
                {
                    if (value.changeColor)
                    {
                        str = str.Replace("{" + value.keyword + "}", "<color=#" + ColorUtility.ToHtmlStringRGBA(value.color) + ">" + value.value + "</color>");
                    }
                    else
                    {
                        str = str.Replace("{" + value.keyword + "}", value.value);
                    }
                }
            }
        }

        // 한글일 경우 조사 처리
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.Korean && josa)
        {
            if (str.Contains("("))
            {
                str = Myevan.Korean.ReplaceJosa(str);
            }
        }

        return str;
    }

    /// <summary>
    /// Params extension called as text.Convert(a, b). Unlike the list overload, it has no josa
    /// switch and always applies Korean particle handling.
    /// </summary>
    public static string Convert(this string str, params KeywordValue[] keywordValues)
    {
        // Convert에 사용되는 value가 제대로 설정되어있으면 변환 수행
        if (keywordValues != null)
        {
            // 키워드와 값의 조합만큼 반복
            foreach (KeywordValue keywordValue in keywordValues)
            {
                // 문장에서 키워드 검색
                if (str.Contains(keywordValue.keyword))
                {
                    // 색상 변경을 적용했다면
                    if (keywordValue.changeColor)
                    {
                        str = str.Replace("{" + keywordValue.keyword + "}", "<color=#" + ColorUtility.ToHtmlStringRGBA(keywordValue.color) + ">" + keywordValue.value + "</color>");
                    }
                    // 적용하지 않았다면
                    else
                    {
                        str = str.Replace("{" + keywordValue.keyword + "}", keywordValue.value);
                    }
                }
            }
        }

        // 한글일 경우 조사 처리
        if (LocalizationManager.Instance.CurrentLanguage == LocalizationManager.Korean)
        {
            if (str.Contains("("))
            {
                str = Myevan.Korean.ReplaceJosa(str);
            }
        }

        return str;
    }

    [Serializable]
    public struct KeywordValue
    {
        public string keyword;
        public string value;
        public bool changeColor;
        public Color color;

        /// <summary>
        /// Plain replacement: changeColor is false and the color goes unused.
        /// </summary>
        public KeywordValue(string keyword, string value)
        {
            this.keyword = keyword;
            this.value = value;
            this.changeColor = false;
            this.color = Color.white;
        }

        /// <summary>
        /// Sets changeColor, so the value is wrapped in a color tag.
        /// </summary>
        public KeywordValue(string keyword, string value, Color color)
        {
            this.keyword = keyword;
            this.value = value;
            this.changeColor = true;
            this.color = color;
        }


        /// <summary>
        /// Changes this value in place. Because KeywordValue is a struct, copies already stored in
        /// arrays or lists keep their old setting.
        /// </summary>
        public void ChangeColor(Color color)
        {
            this.changeColor = true;
            this.color = color;
        }
    }
}
