/*
 * Tweens a 2D light's intensity, color and point-light outer radius between their start and end
 * values over duration seconds, shaped by animationCurve, then moves on through the to port. Each
 * property changes only when its animate flag is set.
 */
using System.Collections;
using UnityEngine;
using XNode;
using UnityEngine.Rendering.Universal;

[Node.CreateNodeMenu("컷씬 효과/컷씬 Light2D 애니메이션", 1000)]
public class CutSceneAnimateLight2DNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public Light2D targetLight;

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;
    
    [Header("Animation Settings")]
    public float duration = 1f;
    public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    [Header("Animate Intensity")]
    public bool animateIntensity = true;
    public float startIntensity = 0f;
    public float endIntensity = 1f;
    
    [Header("Animate Color")]
    public bool animateColor = false;
    public Color startColor = Color.white;
    public Color endColor = Color.red;

    [Header("Animate Range")]
    public bool animateRange = false;
    public float startRange = 1f;
    public float endRange = 5f;

    [Header("Wait Settings")]
    public bool waitForCompletion = true;

    #region Main
    public override IEnumerator DoMicroEvent() {
        var light = GetInputValue<Light2D>("targetLight");
        
        // A null light logs a warning and ends the step at once, so the graph continues without
        // waiting.
        if (light == null) {
            Debug.LogWarning("Target Light2D is null in CutSceneAnimateLight2DNode");
            yield break;
        }

        // Sampling happens before Time.deltaTime is added, so the first frame uses t = 0 and the
        // last sampled t stays below 1. The assignments after the loop set the exact end state.
        float elapsedTime = 0;

        // With a duration of 0 or less the loop never runs, and the end values apply at once.
        while (elapsedTime < duration) {
            // Example: with duration 2 and 0.5 s elapsed, t is 0.25, which the default ease-in-out
            // curve maps to about 0.16.
            float t = elapsedTime / duration;
            float curveValue = animationCurve.Evaluate(t);

            if (animateIntensity) {
                light.intensity = Mathf.Lerp(startIntensity, endIntensity, curveValue);
            }

            if (animateColor) {
                light.color = Color.Lerp(startColor, endColor, curveValue);
            }

            if (animateRange) {
                // Point Light 2D uses falloff/outer radius logic. Range property is often 'pointLightOuterRadius' in 2D Point Light.
                light.pointLightOuterRadius = Mathf.Lerp(startRange, endRange, curveValue);
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // 최종값 확정
        if (animateIntensity) light.intensity = endIntensity;
        if (animateColor) light.color = endColor;
        if (animateRange) light.pointLightOuterRadius = endRange;
    }
    #endregion;


    #region OtherMethods
    public override CutSceneNode MoveNext() { // UpdateNode를 대체하는 함수
        var connectedPort = GetOutputPort("to").Connection;

        // 연결된 노드가 있으면 해당 노드 호출
        if (connectedPort != null) {
            return connectedPort.node as CutSceneNode;
        }

        return null;
    }
    #endregion;
}
