/*
 * Shows an emoji on a UnitAvatar during a cut scene. It then holds the sequence for waitTime
 * seconds before MoveNext follows the "to" connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 아바타 FX 생성 노드
/// </summary>
[CreateNodeMenu("컷씬 FX/컷씬 아바타 FX 생성", 1000)]
public class CutSceneCreateEmojiNode : CutSceneNode
{
	public UnitAvatar.EEmoji emoji;
	/// <summary>
	/// Pause after the emoji, measured in scaled game time because WaitForSeconds is used.
	/// </summary>
	public float waitTime = 0.5f;

	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public UnitAvatar avatar;

	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;

	[Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
	public CutSceneEmpty to;

	#region CutScene Logics

	public override IEnumerator DoMicroEvent()
	{
		UnitAvatar avatar = GetInputValue<UnitAvatar>("avatar", null);
		// A missing avatar skips the emoji, but the wait still runs, so the sequence timing does
		// not change.
		if (avatar)
			avatar.CreateEmoji(emoji);

		yield return new WaitForSeconds(waitTime);
	}

	public override CutSceneNode MoveNext()
	{
		NodePort port = GetOutputPort("to").Connection;
		if (port != null)
			return port.node as CutSceneNode;
		return null;
	}
	#endregion
}
