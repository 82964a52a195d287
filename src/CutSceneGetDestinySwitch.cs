/*
 * Exposes a destiny switch as a bool output. In play mode, it reads the name and fallback from
 * connected inputs, or from the fields when unconnected, and asks SwitchManager. Outside play
 * mode, it returns false.
 */
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 운명 스위치 값을 얻어옴
/// </summary>
[CreateNodeMenu("Get/Get 컷씬 운명 스위치 값", 1000)]
[NodeTint("#DDDDDD")]
public class CutSceneGetDestinySwitch : Node
{
	public bool switchValue;

	[Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Inherited)]
	public string destinySwitchName = "";
	
	[Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Inherited)]
	public bool fallbackValue;
	
	public override object GetValue(NodePort port)
	{
		if (Application.isPlaying)
		{
			var _name = GetInputValue("destinySwitchName", destinySwitchName);
			var _fallbackValue = GetInputValue("fallbackValue", fallbackValue);
			return SwitchManager.GetDestinySwitch(_name, _fallbackValue);
		}

		return false;
	}
}
