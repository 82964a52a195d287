/*
 * Relays calls, by name, from animation events on this object to the assigned
 * WeaponControllerSimple. Most methods pass their argument through unchanged; the parry one passes
 * a fixed span instead. weaponControllerSimple must be assigned, or every event throws.
 */
using UnityEngine;

public class WeaponControlAnimator : MonoBehaviour
{
	public WeaponControllerSimple weaponControllerSimple;
	public void SendAnimationPlayInfo(string animationName)
	{
		weaponControllerSimple.SendAnimationPlayInfo(animationName);
	}
	public void ResetSharedTargetList()
	{
		weaponControllerSimple.ResetSharedTargetList();
	}
	public void CustomAnimationRequest(string request)
	{
        weaponControllerSimple.CustomAnimationRequest(request);
	}
	public void BeginAttackAnimation(int fireId)
	{
		weaponControllerSimple.BeginAttackAnimation(fireId);
	}
	public void BeginDashAttackAnimation(int fireId)
	{
		weaponControllerSimple.BeginDashAttackAnimation(fireId);
	}
	public void BeginSpecialAttackAnimation(int fireId)
	{
		weaponControllerSimple.BeginSpecialAttackAnimation(fireId);
	}
    public void EndAttackAnimation()
	{
        // The controller method name is used exactly as it is spelled.
        weaponControllerSimple.EndAttckAnimation();
    }
    public void AllowInputBuffer(string bufferName)
	{
        weaponControllerSimple.AllowInputBuffer(bufferName);
    }
    public void SetSortingOrder_MainWeapon(int order)
	{
		weaponControllerSimple.SetSortingOrder_MainWeapon(order);
	}
	public void SetSortingOrder_SubWeapon(int order)
	{
		weaponControllerSimple.SetSortingOrder_SubWeapon(order);
	}
	/// <summary>
	/// The Projectile-named events map to the controller's Swing methods for the basic, dash and
	/// special attacks.
	/// </summary>
	public void CreateBasicAttackProjectile(int idx) {
		weaponControllerSimple.CreateBasicAttackSwing(idx);
    }
	public void CreateDashAttackProjectile(int idx) {
        weaponControllerSimple.CreateDashAttackSwing(idx);
    }
	public void CreateSpecialAttackProjectile(int idx) {
        weaponControllerSimple.CreateSpecialAttackSwing(idx);
    }

	public void MagicEventAnimation_BeginCast()
	{
		weaponControllerSimple.MagicEventAnimation_BeginCast();
	}
	public void MagicEventAnimation_CheckChannelingMagic()
	{
		weaponControllerSimple.MagicEventAnimation_CheckChannelingMagic();
	}
	public void MagicEventAnimation_EndCast()
	{
		weaponControllerSimple.MagicEventAnimation_EndCast();
	}
	public void MagicEventAnimation_StartFire()
	{
		weaponControllerSimple.MagicEventAnimation_StartFire();
	}
	public void MagicEventAnimation_CheckUsingMagic()
	{
		weaponControllerSimple.MagicEventAnimation_CheckUsingMagic();
	}
	public void MagicEventAnimation_StopFire()
	{
		weaponControllerSimple.MagicEventAnimation_StopFire();
	}

    public void StartDodgeInvincible_Parry()
	{
		// The invincibility span comes from this fixed value, since the event carries no
		// parameter.
		weaponControllerSimple.StartParryInvincible(0.2833f);
	}

	/// <summary>
	/// Does nothing; the start call's duration alone sets the span.
	/// </summary>
	public void EndDodgeInvincible_Parry() {}

    
    public void SendMessageToWeapon(string message)
	{
        weaponControllerSimple.SendMessageToWeapon(message);
    }
    /// <summary>
    /// Kept separate from SendMessageToWeapon so the controller can handle client-side messages on
    /// their own path.
    /// </summary>
    public void SendMessageToWeaponClientside(string message)
	{
        weaponControllerSimple.SendMessageToWeaponClientside(message);
    }
    public void StartAttackMove(float speed)
	{
		weaponControllerSimple.StartAttackMove(speed);
	}
	public void EndAttackMove()
	{
		weaponControllerSimple.EndAttackMove();
	}
	public void StartGuard()
	{
		weaponControllerSimple.StartGuard();
	}
	public void StopGuard()
	{
		weaponControllerSimple.StopGuard();
	}
	public void AttackDash(string param)
	{
		weaponControllerSimple.AttackDash(param);
	}
	public void AttackDash_Input(string param)
	{
		weaponControllerSimple.AttackDash_Input(param);
	}
	public void Jump(float time) {
        weaponControllerSimple.Jump(time);
    }
}
