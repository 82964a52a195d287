/// <summary>
/// What the armadillo golem's head is doing as one pattern; the AI starts a new pattern only
/// while both hands and head are Idle.
/// </summary>
public enum Unit_ArmadilloGolem_HeadState
{
    Idle = 0,
    Subshot,
    SpreadBullet
}
