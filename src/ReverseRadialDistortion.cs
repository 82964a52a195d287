/*
 * Runs a distortion that tracks a Transform: PlayReverse holds intensity 7 for the given seconds
 * while re-centring on the target's viewport position each frame, then fades out; StopReverse
 * cancels that and runs the same tracking fade from 7, ending at 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class ReverseRadialDistortion : MonoBehaviour
{
    public Material distortionMaterial;
    public Vector4 offset;

    public float intensity;

    /// <summary>
    /// Read every frame by both coroutines, so it must stay alive until they finish.
    /// </summary>
    public Transform target;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void PlayReverse(Transform t, float time)
    {
        if (distortionMaterial == null)
        {
            Debug.LogError("distortionMaterial is null");
            return;
        }

        target = t;

        StopAllCoroutines();
        StartCoroutine(PlayCoroutine());

        IEnumerator PlayCoroutine()
        {
            animator.Play("RepeatReverse", 0, 0);

            float timer = 0;
            distortionMaterial.SetFloat("_Intensity", 7f);

            // The <= test runs at least one frame even when time is 0.
            while (timer <= time)
            {
                Vector3 screenPoint = Camera.main.WorldToViewportPoint(target.position);
                offset = new Vector4(0f, 0f, screenPoint.x, screenPoint.y);
                distortionMaterial.SetVector("_Offset", offset);

                timer += Time.deltaTime;
                yield return null;
            }

            distortionMaterial.SetFloat("_Intensity", 7f);
            float value = 7f;
            while (value > 0f)
            {
                Vector3 screenPoint = Camera.main.WorldToViewportPoint(target.position);
                offset = new Vector4(0f, 0f, screenPoint.x, screenPoint.y);
                distortionMaterial.SetVector("_Offset", offset);

                distortionMaterial.SetFloat("_Intensity", value);
                // Intensity drops 42 per second: at 60 frames per second each frame removes 0.7,
                // so 7 reaches zero in about 10 frames, a sixth of a second.
                value -= Time.deltaTime * 7f * 6f;
                yield return null;
            }
        }
    }

    public void StopReverse()
    {
        StopAllCoroutines();
        StartCoroutine(StopCoroutine());
    }

    IEnumerator StopCoroutine()
    {
        float value = 7f;
        while (value > 0f)
        {
            Vector3 screenPoint = Camera.main.WorldToViewportPoint(target.position);
            offset = new Vector4(0f, 0f, screenPoint.x, screenPoint.y);
            distortionMaterial.SetVector("_Offset", offset);

            distortionMaterial.SetFloat("_Intensity", value);
            value -= Time.deltaTime * 7f * 6f;
            yield return null;
        }

        // The loop exits after value goes below zero without writing it, so this write leaves the
        // effect fully off.
        distortionMaterial.SetFloat("_Intensity", 0f);
    }
}
