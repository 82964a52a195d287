/// <summary>
/// Adds nothing beyond Charm_Basic, and Weaved returns true.
/// </summary>
public class Charm_RageGain : Charm_Basic
{
	public override bool Weaved()
	{
		return true;
	}
}
