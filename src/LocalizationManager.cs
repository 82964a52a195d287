using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// 언어 리소스 관리
/// </summary>
public class LocalizationManager
{
    /// <summary>
    /// Lazily created on first access and not thread-safe; Destroy clears it so the next access
    /// builds a fresh, uninitialized instance.
    /// </summary>
    private static LocalizationManager instance;

    public static LocalizationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LocalizationManager();
            }
            return instance;
        }
    }

    // { 언어, { key, value, ...}, ...}
    private Dictionary<string, SortedDictionary<string, string>> textTable;
    /// <summary>
    /// Points at one of the textTable entries, so mod overrides merged into that language also show
    /// up in fallback lookups.
    /// </summary>
    private SortedDictionary<string, string> fallbackTextTable;

    public List<string> Languages = new List<string>();
    public Dictionary<string, string> LanguageNames = new Dictionary<string, string>();

    public Dictionary<string, TMP_FontAsset> fontAssets = new Dictionary<string, TMP_FontAsset>();
    public Dictionary<string, FontMaterials> fontMaterialPresets = new Dictionary<string, FontMaterials>();

    public string fallbackLanguage = "";

    public event Action<string> OnLanguageChanged;

    public string CurrentLanguage { get; private set; } // 현재 적용중인 언어
    /// <summary>
    /// Only ever reset to false here; nothing in this class sets it true.
    /// </summary>
    public static bool ValueHasChanged { get; private set; } = false;

    public const string Korean = "ko-KR";
    public const string English = "en-US";

    /// <summary>
    /// 로컬라이징 매니저 생성시 호출
    /// </summary>
    public void Initialize()
    {
        // Initialize rebuilds the text table and the font lookups from scratch.
        ValueHasChanged = false;
        textTable = new Dictionary<string, SortedDictionary<string, string>>();

        // 언어 리스트
        Languages.Clear();

        // 인게임인 경우 폰트 에셋 찾아놓기
        fontAssets.Clear(); // 폰트 리셋
        fontMaterialPresets.Clear();

        if (Application.isPlaying)
        {
            foreach (var fonts in Resources.LoadAll<TMP_FontAsset>("Font"))
            {
                // Add throws if two font assets under Resources/Font share a name.
                fontAssets.Add(fonts.name, fonts);
            }

            foreach (var fonts in Resources.LoadAll<FontMaterials>("Font"))
            {
                // Presets are keyed by the part of the asset name before the first '@', so
                // "Main@Outline" registers as "Main".
                string[] temp = fonts.name.Split('@');
                fontMaterialPresets.Add(temp[0], fonts);
            }
        }

        // Throws if the StreamingAssets Localization folder does not exist, which aborts the whole
        // initialization.
        foreach (var jsonFile in Directory.EnumerateFiles(Path.Combine(Application.streamingAssetsPath, "Localization"), "*.json"))
        {

            // The file name is the language code, so "en-US.json" registers the language "en-US".
            var langCode = Path.GetFileNameWithoutExtension(jsonFile); // 파일의 이름이 언어 코드임

            Debug.Log("언어 파일 발견 : " + langCode);

            SortedDictionary<string, string> dic;
            try
            {
                using (var stream = new FileStream(jsonFile, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(stream))
                {
                    dic = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                // A file that fails to parse is skipped and its language is not listed, instead of
                // stopping the other languages.
                dic = null;
            }

            if (dic != null)
			{
				// 테이블 추가
                Languages.Add(langCode); // 지원 가능 언어 추가
                textTable[langCode] = dic; // 해당 언어에 대한 처리테이블 추가
            }
		}

        // 모드 추가
        try
		{
            // Mods load after the base files so their entries can override base text key by key; a
            // failure here only logs and keeps the base tables.
            SteamWorkshopLoader steamWorkshopLoader = null;
            var obj = SingletonObject.Find("SteamManager");
            if (obj)
			{
                steamWorkshopLoader = obj.GetComponent<SteamWorkshopLoader>();
                if (steamWorkshopLoader)
                {
                    LoadLanguageFromWorkshop(steamWorkshopLoader.loadedModList);
                }
            }
        }
        catch (Exception ex)
		{
            Debug.LogError($"로컬라이징 모드 로딩 실패 : {ex.Message}");
        }

        // Fallback 처리
        // 영어가 있으면 영어를 폴백으로
        if (Languages.Contains(English))
        {
            fallbackTextTable = textTable[English];
            fallbackLanguage = English;
        }
        // 영어가 없고 한국어가 있으면 한국어를 폴백으로
        else if (Languages.Contains(Korean))
        {
            fallbackTextTable = textTable[Korean];
            fallbackLanguage = Korean;
        }
        // 그 외에는 첫번째 언어를 폴백으로
        else
        {
            // First() throws when no language loaded at all; Dictionary order is not guaranteed,
            // so "first" is whichever entry enumeration yields.
            var kv = textTable.First();
            fallbackTextTable = kv.Value;
            fallbackLanguage = kv.Key;
        }

        Debug.Log("Fallback Language : " + fallbackLanguage);

        // Stays English when the options object is missing; an unset or blank saved option also
        // falls back to English.
        string chosedLanguage = English;
        if (OptionsBinding.Instance)
        {
            chosedLanguage = OptionsBinding.Instance.Options.GetString("GamePlayLanguage", "");
        }

        if (string.IsNullOrWhiteSpace(chosedLanguage))
        {
            chosedLanguage = English;
        }
        if (!Languages.Contains(chosedLanguage))
        {
            Debug.LogError($"언어가 없음 : {chosedLanguage}");
            if (Languages.Count > 0)
			{
                // Unknown saved languages fall back to the first listed language, or to "" when
                // none exist, in which case no change event fires.
                chosedLanguage = Languages.First();
            }
			else
			{
                chosedLanguage = "";
            }
        }

        LoadLanguage(chosedLanguage);
    }

    /// <summary>
    /// 로컬라이징 매니저 삭제시 호출
    /// </summary>
    public void Destroy()
    {
        instance = null;
    }

    /// <summary>
    /// A mod file for an existing language merges into it, and later mods overwrite earlier ones on
    /// duplicate keys; unlike base files, a parse error here throws out to Initialize's catch and
    /// stops the remaining mods.
    /// </summary>
    public void LoadLanguageFromWorkshop(List<HeathenEngineering.SteamworksIntegration.WorkshopItem> loadedModList)
    {
        // 중복 불가. 덮어씌움.
        foreach (var item in loadedModList)
        {
            if (!item.IsInstalled) continue;

            var dir = item.FolderPath;
            if (!dir.Exists) continue;

            var localizationDir = Path.Combine(dir.FullName, "Localization");
            if (!Directory.Exists(localizationDir)) continue;

            foreach (var jsonFile in Directory.EnumerateFiles(localizationDir, "*.json"))
            {
                var langCode = Path.GetFileNameWithoutExtension(jsonFile); // 파일의 이름이 언어 코드임

                Debug.Log("모드 내 언어 파일 발견 : " + langCode);

                if (!Languages.Contains(langCode))
                {
                    Languages.Add(langCode); // 지원 가능 언어 추가
                }

                using (var stream = new FileStream(jsonFile, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(stream))
                {
                    SortedDictionary<string, string> dic = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(reader.ReadToEnd());

                    if (!textTable.ContainsKey(langCode))
                    {
                        // The deserialized table is stored as is, so a file containing JSON null
                        // leaves a null table for that language.
                        textTable[langCode] = dic;
                    }
                    else
					{
                        foreach (var kv in dic)
						{
                            textTable[langCode][kv.Key] = kv.Value;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 현재 언어 지정 및 언어 변경 알림
    /// </summary>
    /// <param name="language">언어 코드</param>
    public void LoadLanguage(string language)
    {
        // Only records the code; text is not reloaded here, listeners are expected to call GetText
        // with it.
        CurrentLanguage = language;

        if (!string.IsNullOrEmpty(language))
        {
            OnLanguageChanged?.Invoke(language);
        }
    }

    public static bool SaveToJson(string[] languages)
    {
        return false;
    }

    public void CreateKey(string language, string key, string value)
	{
	}

    public void ChangeText(string language, string key, string newValue)
    {
    }

    /// <summary>
    /// 해당 언어에 해당 키 값이 있는 지 확인 여부
    /// </summary>
    public bool HasKey(string language, string key)
    {
        // Unlike GetText, an unknown language returns false instead of throwing.
        if (!textTable.ContainsKey(language))
        {
            return false;
        }

        return textTable[language].ContainsKey(key);
    }

    /// <summary>
    /// 해당 언어에 해당 키 값이 존재하는 경우 값을 반환하고,
    /// 값이 비어있으면 폴백 테이블의 값을, 폴백 테이블에도 없으면 "####" 문자열을 반환합니다.
    /// 해당 언어에 해당 키가 없으면 폴백 언어의 값을, 그마저 없으면 키를 반환합니다.
    /// </summary>
    public string GetText(string language, string key)
    {
        // 키가 없으면 null을 반환
        if (key == null)
        {
            return null;
        }

        // 키가 비어있으면 빈 문자열 반환
        if (key == "")
        {
            return "";
        }

        // Throws KeyNotFoundException when the language was never loaded, including the "" set
        // when no languages exist.
        if (textTable[language].ContainsKey(key))
        {
            // An empty value means "untranslated": the fallback value is used, and "####" marks a
            // key missing even there.
            if (textTable[language][key] == "")
            {
                // 현재 언어의 테이블에서 값을 찾을 수는 있지만 그 값이 비어있다면 폴백 테이블(영어 or 한국어 or 제일 먼저 찾아지는 언어)에서 다시 한번 검색
                if (fallbackTextTable.TryGetValue(key, out string result))
				{
                    return result;
                }

                // 폴백 테이블에서도 비어있다면 Missing Loc Key라는 뜻으로 "####"를 반환
                return "####";
            }

            return textTable[language][key];
        }

		// Without a fallback language the key itself is shown so missing text stays visible.
		if (string.IsNullOrEmpty(fallbackLanguage))
        {
            return key;
        }

        // 현재 언어의 테이블에서 값을 찾을 수 없으면 폴백 테이블(영어 or 한국어 or 제일 먼저 찾아지는 언어)에서 다시 한번 검색
        if (textTable[fallbackLanguage].TryGetValue(key, out string result2))
        {
            return result2;
        }

        return key;
    }
}
