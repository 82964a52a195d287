/*
 * Teleports the observed player avatar to the assigned TeleportPoint behind a screen fade-out. It
 * does this only when no fade is running and the avatar is alive, out of battle and able to move.
 */
using UnityEngine;

public class UI_ClickToTeleport : MonoBehaviour
{
    private TeleportPoint point;

    public void SetPosition(TeleportPoint point)
    {
        this.point = point;
    }

    public void Teleport()
    {

        Debug.Log("Request Teleport");

        if (point == null)
        {
            return;
        }

        if(ScreenFader.Instance.IsFading)
        {
            return;
        }

        PlayerAvatar avatar = GameCamera.Instance.Observer.GetComponent<PlayerAvatar>();

        if (avatar && !avatar.IsDead && !avatar.IsInBattle)
        {
			if (!avatar.CanMove || avatar.blockMoveByInput > 0 || avatar.CanFastMove.IsFalse())
			{ return; }
			ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.NextFloor, () =>
            {
                // The conditions are checked again inside the fade callback, because the avatar's
                // state can change while the screen fades.
                if (avatar && !avatar.IsDead && !avatar.IsInBattle)
                {
					if (!avatar.CanMove || avatar.blockMoveByInput > 0 || avatar.CanFastMove.IsFalse())
					{ return; }
					avatar.ReqSetPosition(point.GetTeleportTargetPosition(), true);
                    GameCamera.Instance.targetTracker.SetCameraPosition(avatar.transform.position);
                }
            });
        }
    }

}
