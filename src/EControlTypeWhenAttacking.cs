/// <summary>
/// Whether movement continues or stops while attacking; Move is 0.
/// </summary>
public enum EControlTypeWhenAttacking
{
    Move = 0,
    Stop,
}
