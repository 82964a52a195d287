/*
 * Applies selected property overrides to a URP Light2D during a cut scene. The light comes from
 * the targetLight input, and each value field is paired with a change flag. Only flagged values
 * are written to the light. The node then waits one frame, and MoveNext follows the "to"
 * connection.
 */
using System.Collections;
using UnityEngine;
using XNode;
using UnityEngine.Rendering.Universal;

/// <summary>
/// 컷씬 Light2D 제어
/// </summary>
[CreateNodeMenu("컷씬 라이트/컷씬 Light2D 제어", 1000)]
public class CutSceneControlLight2DNode : CutSceneNode
{
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public Light2D targetLight;
	
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;

	[Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
	public CutSceneEmpty to;

	[Header("Light Properties")]
	public bool enabled = true;
	/// <summary>
	/// Each change flag gates the value just above it, so a false flag leaves the light's current
	/// setting untouched even if the value differs.
	/// </summary>
	public bool changeEnabled = false;
	
	[Range(0f, 5f)]
	public float intensity = 1f;
	public bool changeIntensity = false;
	
	public Color color = Color.white;
	public bool changeColor = false;
	
	[Range(0f, 20f)]
	public float range = 5f;
	public bool changeRange = false;
	
	[Range(0f, 1f)]
	public float falloffIntensity = 0.5f;
	public bool changeFalloffIntensity = false;
	
	[Range(0f, 10f)]
	public float innerRadius = 0f;
	public bool changeInnerRadius = false;

	#region CutScene Logics

	public override IEnumerator DoMicroEvent()
	{
		Light2D light = GetInputValue<Light2D>("targetLight", null);
		
		if (light == null)
		{
			Debug.LogWarning("Target Light2D is null in CutSceneControlLight2DNode");
			// If no light is resolved, the coroutine ends at once and skips the one-frame wait.
			yield break;
		}

		// 설정된 값만 변경
		if (changeEnabled)
		{
			light.enabled = enabled;
		}
		
		if (changeIntensity)
		{
			light.intensity = intensity;
		}
		
		if (changeColor)
		{
			light.color = color;
		}
		
		if (changeRange)
		{
			// The range field drives the light's outer point radius, and innerRadius below sets
			// the inner radius.
			light.pointLightOuterRadius = range;
		}
		
		if (changeFalloffIntensity)
		{
			light.falloffIntensity = falloffIntensity;
		}
		
		if (changeInnerRadius)
		{
			light.pointLightInnerRadius = innerRadius;
		}

		yield return null;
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
