/// <summary>
/// State names of the small UI sprite animators; ToString gives the AnimationSet state name.
/// </summary>
public enum AnimationNames
{
    IDLE,
    ACTION,
    EXIT
}
