using UnityEngine;

/// <summary>
/// One damage number or hit message (BLOCK, EVADE, GUARD BREAK...) that the server collects while
/// applying damage and sends to clients in one RPC. The colour travels as 0-255 bytes; msgType is
/// the EMsgType value as a number.
/// </summary>
public class DamageFeedback
{
    public enum EMsgType
    {
        Normal = 0,
        Critical = 1,
        Execution = 2,
        Block = 3,
        Evade = 4,
        Guard = 5,
        GuardBreak = 6,
        ArmorBreak = 7,
        PerfectGuard = 8
    }

    public Vector2 position;
    public int msgType;
    public int damageValue;
    public byte r, g, b, a;
    public int fontSize;
    public bool isPrivate;
    public UnitAvatar self;
    public UnitAvatar attacker;

    public DamageFeedback(Vector2 position, EMsgType msgType, int damageValue, Color color, int fontSize, bool isPrivate, UnitAvatar self, UnitAvatar attacker)
    {
        this.position = position;
        this.msgType = (int)msgType;
        this.damageValue = damageValue;
        Color32 color32 = color;
        r = color32.r;
        g = color32.g;
        b = color32.b;
        a = color32.a;
        this.fontSize = fontSize;
        this.isPrivate = isPrivate;
        this.self = self;
        this.attacker = attacker;
    }
}
