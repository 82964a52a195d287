/// <summary>
/// While the effect is enabled, adds 1 to the avatar's FLAMESWORDRETURN custom stat, and removes
/// that 1 when disabled.
/// </summary>
public class Charm_FlameSwordReturn : Charm_StatusInstance
{
	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)NetworkAvatar)
		{
			NetworkAvatar.AddCustomStatUnsafe("FLAMESWORDRETURN", 1);
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)NetworkAvatar)
		{
			NetworkAvatar.AddCustomStatUnsafe("FLAMESWORDRETURN", -1);
		}
	}
}
