/*
 * Plays a glitch animation chosen by type and then, every frame until Stop, copies the three
 * public intensity fields into the glitch material, so the shader follows those fields while the
 * effect runs.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class Glitch : MonoBehaviour
{
    public Material glitchMaterial;
    public float glitchIntensity;
    public float colorIntensity;
    public float colorTint = 1;

    /// <summary>
    /// Type 1 and 2 pick the variant states; any other value plays the default one.
    /// </summary>
    public void Play(int type = 0)
    {
        if (glitchMaterial == null)
        {
            Debug.LogError("distortionMaterial is null");
            return;
        }

        Animator animator = GetComponent<Animator>();
        StartCoroutine(PlayRoutine());

        IEnumerator PlayRoutine()
        {
            switch (type)
            {
                case 1:
                    // Layer 0 and normalized time 0 restart the state from its beginning.
                    animator.Play("Glitch_Type2", 0, 0);
                    break;
                case 2:
                    animator.Play("Glitch_Type3", 0, 0);
                    break;
                default:
                    animator.Play("Glitch", 0, 0);
                    break;
            }

            while (true)
            {
                // 실시간 파라미터 변경
                glitchMaterial.SetFloat("_GlitchIntensity", glitchIntensity);
                glitchMaterial.SetFloat("_ColorIntensity", colorIntensity);
                glitchMaterial.SetFloat("_ColorTint", colorTint);
                yield return null;
            }
        }
    }

    public void Stop()
    {
        // Ends the update loop; the material keeps the values last written.
        StopAllCoroutines();
    }
}
