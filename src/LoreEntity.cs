using UnityEngine;

[CreateAssetMenu(fileName = "New Lore", menuName = "Lore/Lore")]
public class LoreEntity : ScriptableObject
{
    [Header("Save")]
    [Message("Lore Key는 로어 조회 여부를 확인하는데 사용합니다. 비어있으면 ViewOnce 옵션이 무시됩니다.")]
    public string key = "";
    [Message("Unlock Loc: 어디에서 이 로어가 언락되는지 적어둠. 메모용도")]
    public string UnlockLoc = "";

    [Header("Group")]
    [Message("런에서 동일 그룹 오브젝트 중 하나만 활성화됩니다. 비어있으면 항상 활성화됩니다.")]
    public string dialogPropGroupName = "";

    [Header("Journal Panel")]
    [Message("일지 패널에 표시되는 여부를 지정합니다.")]
    public bool showJournalPanel = false;
    public bool viewOnce = false;
    public int order = 0;

    [Header("Category")]
    [Message("일지에서 카테고리 구분을 위해 사용됩니다. 비어있으면 기타에 표시됩니다.")]
    public string category = "";

    [Header("Dialog Prop Data")]
    [Message("프롭과 상호작용 시 보여질 내용입니다.")]
    public ELoreType type;
    public ELoreDisplayType displayType;

    [Header("Lore - Text Data")]
    public LocalizedString dialogPropDescription = new LocalizedString("");
    public LocalizedString journalTitle = new LocalizedString("");
    public LocalizedString journalDescription = new LocalizedString("");

    [Header("Lore - Image Prefab Data")]
    public GameObject imagePrefab;

    [Header("Journal Data")]
    [Message("일지에서 보여질 내용입니다.")]
    public GameObject journalImagePrefab;

    // 로어 조회 여부를 확인. 이 기능 사용하려면 key가 비어있지 않아야 함.
    public bool IsViewed()
	{
        // Without a key, the entry always counts as unviewed and never as read.
        if (string.IsNullOrEmpty(key)) return false;

        return LoreDatabase.IsViewed(key);
    }

    // ViewOnce 옵션이 꺼져있으면 true, 옵션이 켜져있으면 조회 여부에 따라 반환
    public bool CanBeViewed()
	{
        // An entry with viewOnce but no key can always be viewed, since IsViewed is false for it.
        return !viewOnce || IsViewed() == false;
    }

    // 조회된 것으로 마크. true반환 시 새로운 조회가 이루어진 것.
    public bool MarkAsViewed()
	{
        // Returns true only on the first transition to viewed; callers use that to flag new lore.
        if (string.IsNullOrEmpty(key)) return false;

        // isViewed는 DialogProp_key_Viewed 키로 SaveManager에 저장됨
        if (IsViewed()) return false;

        LoreDatabase.MarkAsViewed(key);

        return true;
	}

    // 읽음 여부 확인. 이 기능 사용하려면 key가 비어있지 않아야 함.
    public bool IsRead()
	{
        if (string.IsNullOrEmpty(key)) return false;

        return LoreDatabase.IsRead(key);
    }

    // 읽은 것으로 마크. 이 기능 사용하려면 key가 비어있지 않아야 함.
    public void MarkAsRead()
    {
        if (string.IsNullOrEmpty(key)) return;

        LoreDatabase.MarkAsRead(key);
    }
}
