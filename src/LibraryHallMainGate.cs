/// <summary>
/// Declares no members of its own, so it behaves exactly as AreaProp does.
/// </summary>
public class LibraryHallMainGate : AreaProp
{

}
