using System;

/// <summary>
/// The result of ApplyDamage as the traps read it. It converts from EApplyDamageResult; Hitted
/// is a hit that went through (Success).
/// </summary>
public readonly struct ECharacterHittedResult : IEquatable<ECharacterHittedResult>
{
    public static readonly ECharacterHittedResult Hitted = new ECharacterHittedResult(EApplyDamageResult.Success);

    public readonly EApplyDamageResult Result;

    public ECharacterHittedResult(EApplyDamageResult result)
    {
        Result = result;
    }

    public static implicit operator ECharacterHittedResult(EApplyDamageResult result) => new ECharacterHittedResult(result);

    public static bool operator ==(ECharacterHittedResult a, ECharacterHittedResult b) => a.Result == b.Result;
    public static bool operator !=(ECharacterHittedResult a, ECharacterHittedResult b) => a.Result != b.Result;

    public bool Equals(ECharacterHittedResult other) => Result == other.Result;
    public override bool Equals(object obj) => obj is ECharacterHittedResult other && Equals(other);
    public override int GetHashCode() => (int)Result;
    public override string ToString() => Result.ToString();
}
