/*
 * Shows a small animated sprite that trails the owner's avatar on each client and plays a cast
 * animation whenever the server reports that a skill's cast motion was skipped. OnConnected caches
 * the avatar's SkillController, and OnEnabledEffect subscribes to its server-side skip event only
 * if that cache is set, so the connect step must come first. On the server the handler sends
 * RpcCast. Clients receive it through the handler registered in the static constructor, which sets
 * castAnimationTrigger. The animator then moves from IDLE to CAST, and its CAST-to-IDLE transition
 * always passes its criterion.
 */
using System.Collections.Generic;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;

public class Charm_QuickCast : Charm_StatusInstance
{
	private float angle;
	public Animator2D_Basic animator;

	public Trigger castAnimationTrigger = new Trigger();

	private SkillController skillController;

	private void Start()
	{
		// The IDLE→CAST edge polls the trigger. The CAST→IDLE criterion always returns true, so
		// leaving CAST depends only on the transition's final flag.
		animator.SetTransition(new List<FSMTransitionMetadata>
		{
			new FSMTransitionMetadata("IDLE", "CAST", new FSMTransitionCriteria(castAnimationTrigger.IsTriggered), false),
			new FSMTransitionMetadata("CAST", "IDLE", new FSMTransitionCriteria(() => true), true)
		});
	}

	private void LateUpdate()
	{
		// Only the visual position is driven here, so the server skips this work.
		if (base.isClient)
		{
			angle += Time.deltaTime * 30f;
			if ((bool)NetworkAvatar)
			{
				// Target point is the avatar position shifted by (-0.5, 0.125).
				Vector3 vector = NetworkAvatar.transform.position + new Vector3(-0.5f, 0.125f);
				Vector3 vector2 = vector - base.transform.position;
				// Snaps when more than 10 units away (squared distance 100), for example after a
				// teleport. Otherwise it closes 10·deltaTime of the gap each frame: at 60 fps that
				// is about a sixth of the remaining distance.
				if (vector2.sqrMagnitude > 100f)
				{
					base.transform.position = vector;
				}
				else
				{
					base.transform.position += vector2 * 10f * Time.deltaTime;
				}
			}
			else
			{
				// With no avatar the sprite is parked far off-screen rather than destroyed.
				base.transform.position = new Vector3(-3000f, 0f);
			}
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		skillController = NetworkAvatar.GetComponent<SkillController>();
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		// Cleared so that a later enable does not subscribe to a controller from a previous
		// avatar.
		skillController = null;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)skillController)
		{
			skillController.OnCastMotionSkippedServerside += OnCastMotionSkippedServerside;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)skillController)
		{
			skillController.OnCastMotionSkippedServerside -= OnCastMotionSkippedServerside;
		}
	}

	private void OnCastMotionSkippedServerside()
	{
		RpcCast();
	}

	[ClientRpc]
	public void RpcCast()
	{
		// No arguments are written, so the pooled writer only carries the call header. It goes
		// back to the pool after sending.
		NetworkWriterPooled networkWriterPooled = NetworkWriterPool.Get();
		SendRPCInternal("System.Void Charm_QuickCast::RpcCast()", 89472663, networkWriterPooled, 0, true);
		NetworkWriterPool.Return(networkWriterPooled);
	}

	public override bool Weaved()
	{
		return true;
	}

	protected void UserCode_RpcCast()
	{
		castAnimationTrigger.SetValue(value: true);
	}

	protected static void InvokeUserCode_RpcCast(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCast called on server.");
		}
		else
		{
			((Charm_QuickCast)obj).UserCode_RpcCast();
		}
	}

	static Charm_QuickCast()
	{
		// Binds the string name used by SendRPCInternal to InvokeUserCode_RpcCast, so incoming
		// calls reach UserCode_RpcCast on clients.
		RemoteProcedureCalls.RegisterRpc(typeof(Charm_QuickCast), "System.Void Charm_QuickCast::RpcCast()", InvokeUserCode_RpcCast);
	}
}
