/// <summary>
/// The fanatic buffer's circle while it readies a buff: BEGIN plays once, LOOP repeats until the buffer sets EndRequest, then END plays
/// and the circle exits (and returns to its pool).
/// </summary>
public class SpriteFxAnimation_FanaticBufferCircle : SpriteFxAnimation_MagicCircle
{
}
