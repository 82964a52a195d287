/*
 * Turns tagged text into rich text. Convert finds every <tag=...> marker and replaces it either
 * with a keyword entity's colored text, which can be linked and can carry an icon, or with an item
 * name, an NPC name or a localized string for ITEM:, NPC: and TEXT: markers. Keyword and damage-id
 * assets are indexed in two static dictionaries, which Initialize fills together and Destroy
 * clears together. Markers that match nothing stay in the text unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Text;
using System;
using TMPro;
using Febucci.UI;

/// <summary>
/// Static lookup for keyword and damage-id assets loaded from Resources; the first lookup, and the
/// first after Destroy, runs Initialize.
/// </summary>
public static class KeywordDatabase
{
    /// <summary>
    /// Filled together with keywordDictionary. GetDamageIdEntity relies on both being set by the
    /// same Initialize call.
    /// </summary>
    private static Dictionary<string, DamageIdEntity> damageIdDictionary = null;
    private static Dictionary<string, KeywordEntity> keywordDictionary = null;

    public static void Initialize()
    {
        keywordDictionary = new Dictionary<string, KeywordEntity>();
        var items = Resources.LoadAll<KeywordEntity>("Keyword");
        foreach (var item in items)
        {
            // Assets with an empty key are logged and skipped. For a duplicate key, the first
            // asset loaded is kept.
            if (item.keyword == "")
            {
                Debug.LogError($"{item}에 키가 비어있음");
                continue;
            }
            if (keywordDictionary.ContainsKey(item.keyword))
            {
                Debug.LogError($"{item}에 설정된 키 '{item.keyword}'는 이미 쓰이고 있음");
                continue;
            }

            keywordDictionary.Add(item.keyword, item);
        }

        damageIdDictionary = new Dictionary<string, DamageIdEntity>();
        var damageIds = Resources.LoadAll<DamageIdEntity>("DamageId");
        foreach (var item in damageIds)
        {
            // Indexer assignment, so with duplicate ids the asset loaded last wins and nothing is
            // logged, unlike the keyword loop.
            damageIdDictionary[item.id] = item;
        }
    }

    public static void Destroy()
    {
        // After this, the next lookup reloads everything from Resources.
        keywordDictionary = null;
        damageIdDictionary = null;
    }


    /// <summary>
    /// 입력된 문자열에서 태그가 붙어있는 문자열을 색상이 칠해진 String으로 바꿔 출력한다.
    /// </summary>
    public static string Convert(string str, bool useColor = true, bool useSprite = true)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }

        if (keywordDictionary == null) Initialize();
        //아직 초기화되지 않았다면 원본 문자열 반환
        if (keywordDictionary == null)
        {
            return str;
        }

        StringBuilder sb = new StringBuilder(str);
        // The lazy match stops at the first '>', so "Hit <tag=Burn> now" captures Burn as group 1.
        string pattern = "<tag=(.*?)>";
        var matches = Regex.Matches(str, pattern);

        // Matches are taken from the original string, but sb.Replace rewrites every copy of a
        // marker at once. A repeated marker is therefore handled on its first match, and later
        // identical matches find nothing left to replace.
        foreach (Match match in matches)
        {
            KeywordEntity entity = KeywordDatabase.GetEntity(match.Groups[1].Value);

            if (entity != null)
            {
                if (entity.displayDetails)
                {
                    // Wraps the text in a TextMeshPro link whose id is the entity's keyword, the
                    // same key GetConnecteDetailEntity accepts.
                    sb.Replace(match.Value, $"<link={entity.keyword}>{entity.Convert(useColor: useColor, useSprite: useSprite)}</link>");
                }
                else
                {
                    sb.Replace(match.Value, $"{entity.Convert(useColor: useColor, useSprite: useSprite)}");
                }
            }
            else
            {
                // Non-entity markers need the form TYPE:value with exactly one colon, e.g.
                // ITEM:12, NPC:name or TEXT:key. An unknown type, an item id that can't be parsed,
                // or a failed lookup leaves the marker as written, with no warning.
                string[] s = match.Groups[1].Value.Split(':');
                if (s.Length == 2)
                {
                    string type = s[0];
                    string value = s[1];
                    if (type == "ITEM")
                    {
                        if (int.TryParse(value, out int itemId))
                        {
                            ItemEntity item = ItemDatabase.FindItemById(itemId);
                            if (item != null)
                            {
                                sb.Replace(match.Value, item.Name);
                            }
                        }
                    }
                    else if (type == "NPC")
                    {
                        SocialIDEntity social = SocialIDDatabase.FindByName(value);
                        if (social != null)
                        {
                            sb.Replace(match.Value, social.aName.ToString());
                        }

                    }
                    else if (type == "TEXT")
                    {
                        sb.Replace(match.Value, Loc._(value));
                    }
                }

                // 별도 처리가 필요 없다면 경고메시지를 띄움
                else
                {
                    // Only markers that neither name an entity nor split into two parts are
                    // reported.
                    Debug.LogWarning($"KeywordDatabase.Convert: 키워드 엔티티를 찾을 수 없습니다. 태그: <tag={match.Groups[1].Value}>");
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns the entity first, followed by its connected detail entities; an unknown keyword
    /// gives an empty array.
    /// </summary>
    public static KeywordEntity[] GetConnecteDetailEntity(string keyword)
    {
        if (keywordDictionary == null) Initialize();
        List<KeywordEntity> entities = new List<KeywordEntity>();

        if (keywordDictionary.ContainsKey(keyword))
        {
            var keywordEntity = keywordDictionary[keyword];
            entities.Add(keywordEntity);
            entities.AddRange(keywordEntity.connectedDetailEntities);
        }
        return entities.ToArray();
    }

    public static bool IsInitialized()
    {
        // Checks only the keyword dictionary; the damage-id dictionary is set in the same
        // Initialize call.
        return keywordDictionary != null;
    }

    public static KeywordEntity GetEntity(string keyword)
    {
        if (keywordDictionary == null) Initialize();
        if (keywordDictionary == null)
        {
            return null;
        }

        // Returns null for unknown keys, and Convert treats a null result as a non-entity marker.
        if (keywordDictionary.ContainsKey(keyword))
        {
            return keywordDictionary[keyword];
        }
        else
        {
            return null;
        }
    }

    public static DamageIdEntity GetDamageIdEntity(string id)
    {
        if (keywordDictionary == null) Initialize();
        // Unknown ids return null.
        if (damageIdDictionary.TryGetValue(id, out var entity))
        {
            return entity;
        }
        else
        {
            return null;
        }
    }
}
