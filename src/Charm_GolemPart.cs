/*
 * On clients, each late frame places a golem piece at its avatar shifted by an offset slot,
 * raising the body sprite by the slot's y plus recoil, or parks it far off-screen when inactive.
 * Enabling reserves the slot from the avatar and disabling returns it by the stored index.
 */
using Mirror;
using UnityEngine;

public class Charm_GolemPart : Charm_Golem
{
	private void LateUpdate()
	{
		bool isClient = base.isClient;
		if (isClient)
		{
			bool isEffectEnabled = this.IsEffectEnabled;
			if (isEffectEnabled && NetworkAvatar)
			{
				base.transform.position = (Vector2)NetworkAvatar.transform.position + new Vector2(this.positionOffset.x, -0.001f);
				this.body.transform.localPosition = this.gunRecoilOffset + new Vector2(0f, this.positionOffset.y);
			}
			else
			{
				base.transform.position = new Vector3(-1000f, -1000f);
			}
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		this.positionOffset = NetworkAvatar.IssueGolemCharmOffset(out this.reservedIdx);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.ReturnGolemCharmOffset(this.reservedIdx);
	}

	public SpriteRenderer body;

	[SyncVar]
	public Vector2 positionOffset;

	private int reservedIdx = -1;

	protected Vector2 gunRecoilOffset;
}
