/// <summary>
/// How the figure shows in the grass town's first event, held as an int SyncVar: hidden (the
/// starting value 0), coming in by the door, or dissolving away.
/// </summary>
public enum AskardAppearType
{
    Hide = 0,
    AppearByDoor,
    HideYourLegs
}
