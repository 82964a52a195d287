/// <summary>
/// Askard's barrier circle (e.g. the evasion barrier): BEGIN plays once, LOOP repeats until the caster sets EndRequest, then END plays
/// and the circle exits (and returns to its pool).
/// </summary>
public class SpriteFxAnimation_AskardCircle : SpriteFxAnimation_MagicCircle
{
}
