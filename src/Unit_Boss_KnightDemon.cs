using UnityEngine;

/// <summary>
/// The knight demon's body. Its AI acts only while the state is Life.
/// </summary>
public class Unit_Boss_KnightDemon : UnitAvatar
{
    public enum EState
    {
        Life = 0,
        Dead
    }

    public EState state => IsDead ? EState.Dead : EState.Life;
}
