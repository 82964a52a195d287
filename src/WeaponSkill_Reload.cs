/// <summary>
/// Reloads the main weapon whenever an attack press is accepted.
/// </summary>
public class WeaponSkill_Reload : WeaponSkill
{
	protected override void OnStartAttack()
	{
		base.OnStartAttack();
		
		MainWeapon.Reload();
	}
}
