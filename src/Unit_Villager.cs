using System.Collections.Generic;

/// <summary>
/// 플레이어블 캐릭터가 아닌, 무기를 장착하지 않은 유닛에 대한 클래스.
/// 사용하는 곳: NPC 마을 주민, 소모형 보조유닛
/// </summary>
public class Unit_Villager : UnitAvatar
{
    #region 초기화
    /// <summary>
    /// Server-side setup for units without a weapon; every elemental damage stat is seeded from the
    /// same attack value.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        // 이건 서버에서만 걸어줌, 실제 측정은 서버에서만 이뤄지니까.
        {
            AddCustomStat(ECustomStat.PhysicalDamage, attack);
            AddCustomStat(ECustomStat.FireDamage, attack);
            AddCustomStat(ECustomStat.IceDamage, attack);
            AddCustomStat(ECustomStat.LightningDamage, attack);
        }
    }
    #endregion

    #region FSM 트리거 메타데이터

    /// <summary>
    /// Adds the plain walk/stand pair on top of the base transitions; villagers have no look-back
    /// or attack states.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> result = base.SetAnimationTransition();

        // IDLE->MOVE: 이동 입력이 들어온 경우
        result.Add(new("IDLE", "MOVE", new(() => IsAvailableMoveByInput), false));

        // MOVE->IDLE: 이동 입력이 들어오지 않은 경우
        result.Add(new("MOVE", "IDLE", new(() => (!IsAvailableMoveByInput)), false));

        return result;
    }

    #endregion
}
