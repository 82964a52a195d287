/*
 * Starts a radial distortion centred on a world point: Play converts the point to viewport
 * coordinates, plays the animator state named after the chosen Type, then writes offset and
 * intensity to the material each frame until Stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class RadialDistortion : MonoBehaviour
{
    public Material distortionMaterial;
    public Vector4 offset;

    public float intensity;

    public Transform test;

    /// <summary>
    /// Member names are used as Animator state names, so Type.Strong plays state "Strong"; renaming
    /// one needs a matching state.
    /// </summary>
    public enum Type
    {
        Minimal,
        Weak,
        Normal,
        Strong,
        VeryWeak
    }

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void Play(Vector3 point, Type type)
    {
        if (distortionMaterial == null)
        {
            Debug.LogError("distortionMaterial is null");
            return;
        }

        // Ending an earlier run keeps a single loop writing the material.
        StopAllCoroutines();
        StartCoroutine(PlayCoroutine());

        IEnumerator PlayCoroutine()
        {
            // Converted once, so the centre stays put if the point moves; the screen centre maps
            // to 0.5, 0.5.
            Vector3 screenPoint = Camera.main.WorldToViewportPoint(point);
            offset = new Vector4(-200, 0, screenPoint.x, screenPoint.y);

            animator.Play(type.ToString(), 0, 0);

            while (true)
            {
                // 실시간 파라미터 변경
                distortionMaterial.SetVector("_Offset", offset);
                distortionMaterial.SetFloat("_Intensity", intensity);                
                yield return null;
            }
        }
    }

    public void Stop()
    {
        StopAllCoroutines();
    }
}
