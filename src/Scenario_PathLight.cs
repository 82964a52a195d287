/*
 * Moves a light from its start position to targetTransform over 1.5 seconds once the camera's
 * observer comes within recognizeRadius outside a loading screen. It plays a sound at that moment
 * and fades the sprite through alphaCurve, and it stops the particles when alpha drops to 0.05.
 */
using FMODUnity;
using UnityEngine;

public class Scenario_PathLight : MonoBehaviour
{
    bool isParticlePlaying = true;
    public SpriteRenderer bodySprite;
    public ParticleSystem particle;
    public float recognizeRadius = 2f;

    public Transform targetTransform;
    Vector3 defaultPosition;

    bool isMoving = false;
    float moveDivide = 1.5f;
    float moveTime;

    public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));

    public StudioEventEmitter sound;

    private void OnDrawGizmos()
    {
        if (targetTransform)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, recognizeRadius);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, targetTransform.position);
        }
    }

    private void Start()
    {
        defaultPosition = transform.position;
    }

    private void Update()
    {
        if (isParticlePlaying)
        {
            if (bodySprite.color.a <= 0.05f)
            {
                isParticlePlaying = false;
                particle.Stop();
            }
        }

        if (GameCamera.Instance && GameCamera.Instance.Observer)
        {
            if (GameCamera.Instance.Observer.loadingScreenType == -1)
            {
                if (!isMoving)
                {
                    Vector2 playerDir =
                        GameCamera.Instance.Observer.transform.position - transform.position;

                    // The check uses the 2D vector, so depth is ignored; isMoving never resets, so
                    // the sound plays once.
                    if (playerDir.sqrMagnitude <= recognizeRadius * recognizeRadius)
                    {
                        if (sound)
                        {
                            sound.Play();
                        }

                        isMoving = true;
                        moveTime = 0;
                    }
                }
                else
                {
                    moveTime += Time.deltaTime;

                    // Clamping holds the ratio at 1, so the light rests on the target and keeps
                    // the curve's end alpha.
                    if (moveTime >= moveDivide)
                        moveTime = moveDivide;
                }
            }
        }

        // Runs every frame even before triggering; with moveTime 0 the light sits at
        // defaultPosition with the curve's start alpha, and at 0.75 seconds it is halfway.
        bodySprite.color = new(1f, 1f, 1f, alphaCurve.Evaluate(moveTime / moveDivide));
        transform.position = Vector3.Lerp(defaultPosition, targetTransform.position,
            moveTime / moveDivide);
    }
}
