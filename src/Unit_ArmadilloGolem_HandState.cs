/// <summary>
/// What the armadillo golem's hands are doing as one pattern; the AI starts a new pattern only
/// while both hands and head are Idle.
/// </summary>
public enum Unit_ArmadilloGolem_HandState
{
    Idle = 0,
    Stomp,
    ShockwaveSmash,
    Laser
}
