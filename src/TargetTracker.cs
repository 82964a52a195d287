/*
 * Moves an orthographic camera each LateUpdate toward a followed Transform, then adds effects in a
 * fixed order. These are an optional temporary target with offset, a mouse-driven bias, a locked
 * position, clamping to the highest enabled boundary layer, smoothed following, blending toward or
 * back from a CameraBlend, and summed shake offsets. Public methods mostly just set state such as
 * targets, zoom goal, blend mode, locks, boundaries and shake activation. LateUpdate reads that
 * state every frame and writes transform.position and cam.orthographicSize. Zoom, blend and
 * temporary-target durations use Timer instances restarted with SetTimer(0) and advanced in
 * LateUpdate.
 */
using InputSystem = UnityEngine.InputSystem;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TargetTracker : MonoBehaviour
{
    [Header("Temp Target")]
    private bool tempTargetFollowing = false;
    private Timer tempTargetTimer = new Timer();
    private Transform tempTarget;
    /// <summary>
    /// Target saved by SetTempTarget so ResetTempTarget can restore it afterwards.
    /// </summary>
    private Transform prevTarget;
    // Target으로부터의 오프셋
    private Vector3 tempOffset = Vector3.zero;

    [Header("LockPosition")]
    private bool turnOnLockPosition = false;
    private Vector2 lockedPosition;

    /// <summary>
    /// Number of boundary slots; SetBoundaryRestriction and ResetBoundaryRestriction ignore layers
    /// outside 0 to 3.
    /// </summary>
    private const int MaxBoundaryLayers = 4;
    [Header("Boundary Restriction")]
    private bool[] turnOnBoundaryRestriction = new bool[MaxBoundaryLayers];
    private Vector2[] boundaryBottomLeft = new Vector2[]
    {
        Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero
    };

    private Vector2[] boundaryTopRight = new Vector2[]
    {
        Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero
    };

    [Header("Mouse Direction")]
    public float mouseTrackingSpeed = 1f;

    public bool lookAtMouseDirection = false;

    [Header("Camera Blend")]
    public CameraBlend blendTarget;
    private Timer blendTimer = new Timer(1f, false, false);
    /// <summary>
    /// None applies blendTarget directly if one is assigned, Set interpolates from the tracked view
    /// toward blendTarget, and Reset interpolates from blendTarget back to the tracked view.
    /// </summary>
    private enum ECameraBlendingType
    {
        None,
        Set,
        Reset,
    }

    private ECameraBlendingType cameraBlendingType = ECameraBlendingType.None;
    [Header("Zoom In/Out")]
    private bool isZoomMoving = false;
    public const float DefaultZoom = 5.625f;
    /// <summary>
    /// orthographicSize captured when a blend starts or is cleared; it is the starting value of the
    /// blend zoom interpolation.
    /// </summary>
    private float blensStartZoom;
    private Timer zoomTimer = new Timer();

    [Header("Shake")]
    // 조준사격 등등에서 쓰이는 가벼운 흔들림
    public ShakeCamera veryShortShake;
    /// <summary>
    /// Pool for longer shakes; CreateCameraShaking hands out the first inactive entry.
    /// </summary>
    public ShakeCamera[] shakePool = new ShakeCamera[0];
    private bool globalOffsetEnabled = true;
    /// <summary>
    /// Also replaced by SetGlobalOffset and zeroed by SetCameraPosition; it is added to the
    /// position only while globalOffsetEnabled is true.
    /// </summary>
    private Vector3 offset = Vector3.zero; // 마우스 방향으로 치우침
    private Vector2 shakeOffset;

    // 2D 게임이므로 Z는 변화시키지 않는다.
    public float zOffset = -10;

    private Camera cam;

    public Transform Target { get; private set; }

    /// <summary>
    /// Smoothed point that chases the raw target each frame; the final position adds offset, blend
    /// and shake on top of it.
    /// </summary>
    public Vector3 CurrentTargetPosition { get; private set; } = new Vector3(0, 0, 0);

    public float CurrentZoom { get; private set; }
    /// <summary>
    /// Endpoints of the zoom interpolation started by SetZoom; CurrentZoom moves from ZoomFrom to
    /// ZoomTo.
    /// </summary>
    public float ZoomTo { get; private set; }
    public float ZoomFrom { get; private set; }

    private void Awake()
    {
        cam = GetComponent<Camera>();
    }

    private void Start()
    {
        // The Camera's own size is overridden with DefaultZoom at start.
        ZoomTo = DefaultZoom;
        CurrentZoom = ZoomTo;
        cam.orthographicSize = CurrentZoom;
        offset = Vector3.zero;
        shakeOffset = Vector2.zero;
    }

    private void LateUpdate()
    {
        // Temporary tracking
        if (tempTargetFollowing)
        {
            // Unity's bool conversion treats a destroyed or unset Transform as false, so a lost
            // temporary target ends the follow early, as does the timer finishing.
            if (!tempTarget || tempTargetTimer.Update(Time.deltaTime))
            {
                ResetTempTarget();
            }
        }

        // 마우스 방향으로의 폭
        if (lookAtMouseDirection)
        {
            Vector2 mousePosition = InputSystem.Mouse.current.position.ReadValue();
            Vector3 mouseViewportPosition = cam.ScreenToViewportPoint(mousePosition);
            // The viewport position is clamped to 0..1, shifted to -0.5..0.5 and scaled by 8,
            // giving a goal bias of -4..4 units; subtracting offset turns it into the remaining
            // gap. For example, the mouse at the right edge (x 1) with offset.x 0 gives
            // mouseOffset.x = 4.
            Vector3 mouseOffset = (new Vector3(Mathf.Clamp01(mouseViewportPosition.x), Mathf.Clamp01(mouseViewportPosition.y)) + new Vector3(-0.5f, -0.5f)) * 8f - offset;
            // Each frame closes a fraction 0.33 * dt * mouseTrackingSpeed of the gap, so with
            // speed 1 and dt 0.016 about 0.5% of the gap closes per frame.
            offset += 0.33f * GameTimeManager.UnscaledDeltaTime * mouseTrackingSpeed * mouseOffset;
        }

        // 타겟의 위치를 추적
        Vector3 targetPosition = Vector3.zero; // z값은 0입니다
        // Without a Target, targetPosition stays at zero, so the camera drifts toward the origin
        // and the zoom animation does not advance.
        if (Target)
        {
            // 줌 인/아웃
            if (isZoomMoving)
            {
                // When the timer reports completion, CurrentZoom snaps to ZoomTo so the final
                // frame lands exactly on the goal.
                if (zoomTimer.Update(GameTimeManager.UnscaledDeltaTime))
                {
                    isZoomMoving = false;
                    CurrentZoom = ZoomTo;
                }
                else
                {
                    CurrentZoom = Mathf.Lerp(ZoomFrom, ZoomTo, zoomTimer.Ratio);
                }
            }

            targetPosition = Target.transform.position;

            if (tempTargetFollowing)
            {
                targetPosition += tempOffset;
            }

            if (turnOnLockPosition)
            {
                // Assigning the Vector2 sets z to 0.
                targetPosition = lockedPosition;
            }

            // --- 제한선 검사
            int boudnaryIndex = -1;
            // Later enabled layers overwrite the index, so the highest enabled layer wins.
            for (int i = 0; i < turnOnBoundaryRestriction.Length; i++)
            {
                if (turnOnBoundaryRestriction[i])
                {
                    boudnaryIndex = i;
                }
            }

            if (!turnOnLockPosition && boudnaryIndex != -1)
            {
                Vector2 bottomLeft = boundaryBottomLeft[boudnaryIndex];
                Vector2 topRight = boundaryTopRight[boudnaryIndex];

                // orthographicSize is half the view height, and half the width is that times
                // aspect; size 5.625 at aspect 16/9 gives a half width of 10.
                float cameraSizeH = cam.orthographicSize;
                float cameraSizeW = cameraSizeH * cam.aspect;

                Vector2 roomRectSize = topRight - bottomLeft;
                // This is the midpoint of the two corners, used when the view is larger than the
                // room.
                Vector2 roomRectHalfSize = (topRight + bottomLeft) / 2;

                // A view at least as wide as the room cannot keep both edges inside, so the camera
                // is centered instead.
                if (cameraSizeW * 2 >= roomRectSize.x)
                {
                    // Center the room horizontally if the orthographic width is larger or equal to the width of the room rect
                    targetPosition.x = roomRectHalfSize.x;
                }
                else
                {
                    // The edge that pokes out is pushed back: with bottomLeft.x 0, half width 10
                    // and target x 3, x becomes 10.
                    if (targetPosition.x - cameraSizeW < bottomLeft.x)
                    {
                        targetPosition.x = bottomLeft.x + cameraSizeW;
                    }
                    else if (targetPosition.x + cameraSizeW > topRight.x)
                    {
                        targetPosition.x = topRight.x - cameraSizeW;
                    }
                }

                if (cameraSizeH * 2 >= roomRectSize.y)
                {
                    // Center the room vertically if the orthographic height is larger or equal to the height of the room rect
                    targetPosition.y = roomRectHalfSize.y;
                }
                else
                {
                    if (targetPosition.y - cameraSizeH < bottomLeft.y)
                    {
                        targetPosition.y = bottomLeft.y + cameraSizeH;
                    }
                    else if (targetPosition.y + cameraSizeH > topRight.y)
                    {
                        targetPosition.y = topRight.y - cameraSizeH;
                    }
                }
            }
        }

        Vector3 dv = targetPosition - CurrentTargetPosition;
        // Gaps longer than sqrt(500), about 22.4 units, are jumped at once instead of smoothed.
        if (dv.sqrMagnitude > 500.0f)
        {
            CurrentTargetPosition = targetPosition;
        }
        else if (tempTargetFollowing)
        {
            // Each frame moves 4 * dt of the gap while a temporary target is followed and 9 * dt
            // otherwise, which at 60 fps is about 6.7% versus 15%.
            CurrentTargetPosition += 4 * Time.deltaTime * dv;
        }
        else
        {
            CurrentTargetPosition += 9 * Time.deltaTime * dv;
        }

        // 카메라의 최종 위치
        Vector3 calculatedPosition = CurrentTargetPosition;
        if (globalOffsetEnabled)
        {
            calculatedPosition += offset;
        }



        // --- 카메라의 상태를 처리합니다.

        // 1) 특수 상태
        if (cameraBlendingType == ECameraBlendingType.None)
        {
            // With no blend running, an assigned blendTarget sets the size directly, and the
            // position too if changeTarget is set; otherwise the tracker's own CurrentZoom is
            // applied.
            if (blendTarget)
            {
                if (blendTarget.changeTarget)
                {
                    calculatedPosition = blendTarget.transform.position;
                }
                cam.orthographicSize = blendTarget.orthographicSize;
            }
            else
            {
                // 메인 캠에서만 적용됨
                cam.orthographicSize = CurrentZoom;
            }
        }
        else if (cameraBlendingType == ECameraBlendingType.Set)
        {
            // On completion the mode returns to None but blendTarget stays assigned, so the None
            // branch keeps holding the blended view until ClearBlendCamera.
            if (blendTimer.Update(Time.deltaTime))
            {
                cameraBlendingType = ECameraBlendingType.None;
                if (blendTarget.changeTarget)
                {
                    calculatedPosition = blendTarget.transform.position;
                }
                cam.orthographicSize = blendTarget.orthographicSize;
            }
            else
            {
                // 위치 변환
                if (blendTarget.changeTarget)
                {
                    // Ratio rising moves the view from the tracked position toward the blend
                    // camera.
                    calculatedPosition = Vector3.Lerp(
                        calculatedPosition, blendTarget.transform.position, blendTimer.Ratio);
                }
                // 줌 인/아웃
                cam.orthographicSize = Mathf.Lerp(blensStartZoom, blendTarget.orthographicSize, blendTimer.Ratio);
            }
        }
        else if (cameraBlendingType == ECameraBlendingType.Reset)
        {
            if (blendTimer.Update(Time.deltaTime))
            {
                // Dropping blendTarget lets the None branch fall back to CurrentZoom.
                blendTarget = null;
                blensStartZoom = 0;
                cameraBlendingType = ECameraBlendingType.None;
                cam.orthographicSize = CurrentZoom;
            }
            else
            {
                // 위치 변환
                if (blendTarget.changeTarget)
                {
                    // Argument order is reversed from the Set branch, moving from the blend camera
                    // back to the tracked position.
                    calculatedPosition = Vector3.Lerp(
                        blendTarget.transform.position, calculatedPosition, blendTimer.Ratio);
                }

                // 줌 인/아웃
                cam.orthographicSize = Mathf.Lerp(blensStartZoom, CurrentZoom, blendTimer.Ratio);
            }
        }

        // 3) 카메라 흔들림
        shakeOffset = Vector2.zero;
        // Shake is rebuilt from zero each frame by summing the short shake and every active pooled
        // shake.
        if (veryShortShake && veryShortShake.IsActivated)
        {
            shakeOffset += veryShortShake.GetOffset(calculatedPosition, Time.deltaTime);
        }

        foreach (ShakeCamera shakeCamera in shakePool)
        {
            if (shakeCamera.IsActivated)
            {
                shakeOffset += shakeCamera.GetOffset(calculatedPosition, Time.deltaTime);
            }
        }

        // 4) 최종 적용
        calculatedPosition.z = zOffset;
        // Shake moves only x and y; z always comes from zOffset.
        transform.position = new Vector3(calculatedPosition.x + shakeOffset.x, calculatedPosition.y + shakeOffset.y, calculatedPosition.z);
    }

    /// <summary>
    /// Replaces the mouse bias outright; with lookAtMouseDirection on, LateUpdate then eases it
    /// back toward the mouse.
    /// </summary>
    public void SetGlobalOffset(Vector3 offset)
    {
        this.offset = offset;
    }

    public void TurnOnGlobalOffset()
    {
        globalOffsetEnabled = true;
    }

    public void TurnOffGlobalOffset()
    {
        globalOffsetEnabled = false;
    }

    // ------------------------------------ 좌표 및 트래킹 대상 변경 코드
    public void SetTarget(Transform target, bool followImmediately)
    {
        Target = target;
        // With followImmediately the camera jumps to the target instead of smoothing toward it.
        if (followImmediately)
        {
            SetTargetPosition(Target.transform.position);
        }
    }

    public void SetTargetPosition(Vector3 position)
    {
        position.z = 0;
        CurrentTargetPosition = position;
        // Snaps both the follow point and the transform, so the next LateUpdate starts with no gap
        // to close.
        transform.position = CurrentTargetPosition + new Vector3(0, 0, zOffset);
    }

    public void SetTempTarget(Transform target, Vector3 offset, float time, bool immediately = false)
    {
        // Ignored while a temporary target is active; its time must run out or ResetTempTarget
        // must be called first.
        if (tempTargetFollowing)
        {
            return;
        }
        // Very short durations are still accepted, only logged as a warning.
        if (time <= 0.066f)
        {
            Debug.LogWarning("time이 너무 짧습니다.");
        }
        tempTargetFollowing = true;
        // prevTarget must be captured before SetTarget replaces Target.
        prevTarget = Target;
        SetTarget(target, immediately);
        tempTarget = target;
        tempOffset = offset;

        tempTargetTimer.time = time;
        tempTargetTimer.SetTimer(0);
    }

    public void ResetTempTarget()
    {
        if (!tempTargetFollowing)
        {
            return;
        }
        tempTargetFollowing = false;
        // Restores the saved target without snapping, so the camera eases back.
        SetTarget(prevTarget, false);
        tempTarget = null;
    }

    // ------------------------------------ 줌 인/아웃 코드
    public void SetZoom(float zoom, float time)
    {
        isZoomMoving = true;
        ZoomTo = zoom;
        // Starting from the on-screen size lets a zoom begun mid-zoom continue smoothly.
        ZoomFrom = cam.orthographicSize;
        CurrentZoom = cam.orthographicSize;
        zoomTimer.time = time;
        zoomTimer.SetTimer(0);
    }

    public void ResetZoom(float time = 0.3f)
    {
        SetZoom(DefaultZoom, time);
    }

    // -------------------------------------- 카메라 컷신 코드
    public void SetBlendCamera(CameraBlend camera, float time)
    {
        cameraBlendingType = ECameraBlendingType.Set;
        // The blend zoom starts from the current on-screen size, while position blends from the
        // tracked position each frame.
        blensStartZoom = cam.orthographicSize;
        blendTarget = camera;
        blendTimer.time = time;
        blendTimer.SetTimer(0);
    }

    public void ClearBlendCamera(float time)
    {
        // blendTarget is kept so the Reset branch can interpolate away from it; it is cleared when
        // that timer finishes.
        cameraBlendingType = ECameraBlendingType.Reset;
        blensStartZoom = cam.orthographicSize;

        blendTimer.time = time;
        blendTimer.SetTimer(0);
    }

    // -------------------------------------- 본 카메라 위치 잠금
    public void LockPosition(Vector3 position)
    {
        if (!turnOnLockPosition)
        {
            turnOnLockPosition = true;
        }
        // Stored as a Vector2, so the z of position is dropped.
        lockedPosition = position;
    }

    public void UnlockPosition()
    {
        if (turnOnLockPosition)
        {
            turnOnLockPosition = false;
        }
    }

    public void SetBoundaryRestriction(int layer, Vector2 bottomLeft, Vector2 topRight)
    {
        // Out-of-range layers are ignored without any message.
        if (layer < 0 || layer >= MaxBoundaryLayers)
        {
            return;
        }
        turnOnBoundaryRestriction[layer] = true;
        boundaryBottomLeft[layer] = bottomLeft;
        boundaryTopRight[layer] = topRight;
    }

    public void ResetBoundaryRestriction(int layer)
    {
        if (layer < 0 || layer >= MaxBoundaryLayers)
        {
            return;
        }
        // Only clears the flag; the stored corners are left in place.
        turnOnBoundaryRestriction[layer] = false;
    }

    /// <summary>
    /// Durations under 0.08 restart the single veryShortShake and return null. Longer ones take the
    /// first inactive pooled shake and return it, or log an error and return null when every entry
    /// is busy.
    /// </summary>
    public ShakeCamera CreateCameraShaking(Vector3 position, EShakeCameraType type, Vector2 velocity, float time = 0.2f, float sensitivity = 1f)
    {
        // 너무 약한 충격
        if (time < 0.08f)
        {
            veryShortShake.Activate(position, type, velocity, time, sensitivity);
        }
        else
        {
            // 풀에서 하나 꺼냄
            foreach (ShakeCamera shakeCamera in shakePool)
            {
                if (!shakeCamera.IsActivated)
                {
                    shakeCamera.Activate(position, type, velocity, time, sensitivity);
                    return shakeCamera;
                }
            }
            Debug.LogError($"CreateCamereShaking 실패 : 모든 Shake 풀이 동작중임");
        }

        return null;
    }

    public void SetCameraPosition(Vector3 position)
    {
        // Unlike SetTargetPosition, this also clears the mouse bias and keeps the given z.
        offset = Vector3.zero;
        transform.position = position;
        CurrentTargetPosition = position;
    }
}
