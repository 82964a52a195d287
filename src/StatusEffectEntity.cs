using UnityEngine;

/// <summary>
/// Data of one status effect: its id, the StatusEffectModule class that runs it, how it controls
/// the unit and the icon shown over the unit's head.
/// </summary>
[CreateAssetMenu(menuName = "Bratavex/StatusEffect")]
public class StatusEffectEntity : ScriptableObject
{
    public string id;
    [Tooltip("StatusEffectModule를 상속한 클래스 이름")]
    public string moduleClassName = nameof(StatusEffectModule);
    public EStatusEffectControlType controlType;
    public GameObject headFxPrefab;
}
