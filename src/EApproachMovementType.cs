using UnityEngine;

/// <summary>
/// AI의 타겟을 향한 이동 경로를 설정하기 위한 타입
/// </summary>
public enum EApproachMovementType
{
    /// <summary>
    /// None is 0, so a default-initialized field means the AI has no approach preference.
    /// </summary>
    None = 0,
    Closer,
    Farther,
}
