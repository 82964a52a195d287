using UnityEngine;

/// <summary>
/// Disabled is 0, so an unset field leaves the costume disabled, not at Default.
/// </summary>
public enum ECostumeUnlockType
{
    Disabled = 0,
    Default, //기본
    Locked, //해금 전 잠금
    Hidden, //해금 전 숨김
    Dungreed,
    Purchase, //구매로 해금
}
