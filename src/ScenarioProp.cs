/*
 * Drives a scenario character that can start cut scenes, walk to cut-scene targets and otherwise
 * trail the player. On switch-matching ticks, Update plays each listed CutScenePlayer whose switch
 * is on and whose _PLAYED switch is still off, then marks it played. A move requested through
 * SetCutSceneMoving takes priority over following the player. Either branch only sets
 * moveVelocity, which the end of Update turns into facing, the IDLE/MOVE animator flag and a move
 * through the local rigidbody or the transform. With a Seeker, CalculatePath and OnPathComplete
 * fill a path that both branches walk node by node through MoveNextPathNode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScenarioProp : MonoBehaviour
{
    /// <summary>
    /// Pairs a switch name with the cut scene it starts; the switch name plus _PLAYED serves as the
    /// matching played marker.
    /// </summary>
    [Serializable]
    public class SwitchMatching
    {
        public CutScenePlayer player;
        public string switchName = "";
    }

    [Header("Switch Matching")] public List<SwitchMatching> switchMatchings = new List<SwitchMatching>();
    /// <summary>
    /// Switch matching is only checked on frames where this timer's Update returns true, not every
    /// frame.
    /// </summary>
    public Timer switchMatchingTimer = new Timer(0.25f);

    [Header("Move")] public float moveSpeed = 4f;
    Vector3 moveVelocity = Vector3.zero;

    int currentDirection = 1;
    public bool lookAtDirection = true;

    /// <summary>
    /// Advanced only while the player is more than 20 units away, so the follow teleport waits for
    /// it to report true instead of firing on the first far frame.
    /// </summary>
    Timer teleportDelayTimer = new Timer(2f, false, false);

    [Header("Follow Player")] public bool followPlayer;

    public bool doNotFollowPlayerDuringCutScene = false;

    EApproachMovementType followApproachType;

    /// <summary>
    /// One repath timer is shared by the cut-scene and follow branches, so recalculation pacing
    /// carries over when switching between them.
    /// </summary>
    [Header("Pathfinding")] Timer repathTimer = new Timer(1.25f);


    /// <summary>
    /// False while a path request is pending, after a path end is rejected as too far from the
    /// destination, and after the last node is passed; IsPathAvailable then reports false and the
    /// movers stand still.
    /// </summary>
    bool isPathfindingCalculated;
    int currentPathNodeIdx;

    Vector3 pathDestination;

    Pathfinding.Path calculatedPath;

    [Header("CutScene Move")] public bool requestedActorMove;
    Vector3 cutSceneTargetPosition;
    public bool requestedActorLookAtDirection = true;
    float cutSceneMoveStopDistance = 1f;
    float cutSceneMoveTime = 0f;

    [Header("Components")] public Pathfinding.Seeker seeker;

    public TopdownActorRenderingMetadata topdownActorRenderingMetadata;
    public TopdownRigidbodyLocal topdownRigidbodyLocal;

    public bool IsUsingPathfinding => seeker != null;

    public bool IsPathAvailable => isPathfindingCalculated && calculatedPath != null &&
                                   calculatedPath.vectorPath.Count > 0;

    /// <summary>
    /// Indexes without a bounds check, so read it only after IsPathAvailable is true.
    /// </summary>
    public Vector3 CurrentPathNode => calculatedPath.vectorPath[currentPathNodeIdx];

    bool isMoving = false;

    public bool IsCutSceneMoving => requestedActorMove;

    CutScenePlayer currentCutScenePlayer;

    private void Start()
    {
        // Both guards are needed because the rendering metadata and its animator are optional; the
        // transitions read isMoving, which Update sets from moveVelocity.
        if (topdownActorRenderingMetadata && topdownActorRenderingMetadata.animator)
        {
            List<FSMTransitionMetadata> transitions = new()
            {
                new FSMTransitionMetadata("IDLE", "MOVE",
                    new FSMTransitionCriteria(() => isMoving), false),
                new FSMTransitionMetadata("MOVE", "IDLE",
                    new FSMTransitionCriteria(() => !isMoving), false),
            };

            topdownActorRenderingMetadata.animator.SetTransition(transitions);
        }
    }

    void Update()
    {
        // 스위치 매칭 업데이트
        if (switchMatchingTimer.Update(Time.deltaTime))
        {
            bool checkSwitch = true;

            // Game Over 상태에선 트리거 발동하지 않음
            if (UIManager.Instance)
            {
                UI_GameOverLabel gameOverLabel = UIManager.Instance.GetElement<UI_GameOverLabel>();

                if (gameOverLabel && gameOverLabel.IsOpened)
                    checkSwitch = false;
            }

            // 로딩 중이라면 트리거 발동하지 않음
            if (CombatManager.Instance.CurrentPlayer)
            {
                if (CombatManager.Instance.CurrentPlayer.loadingScreenType != -1)
                    checkSwitch = false;
            }

            if (checkSwitch)
            {
                foreach (var switchMatching in switchMatchings)
                {
                    // 필요 스위치 체크
                    if (SwitchManager.GetSwitch(switchMatching.switchName) &&
                        !SwitchManager.GetSwitch(switchMatching.switchName + "_PLAYED"))
                    {
                        // Setting the played marker before starting the cut scene means a switch
                        // that stays on starts its scene only once.
                        SwitchManager.SetSwitch(switchMatching.switchName + "_PLAYED", true);

                        Debug.Log("Switch Matching : " + switchMatching.switchName + ", Play CutScene");

                        switchMatching.player.PlayCutScene();
                        // When several matches fire on one tick the last one is remembered; it is
                        // cleared at the end of a later Update once its IsPlaying goes false.
                        currentCutScenePlayer = switchMatching.player;

                        if (CombatManager.Instance.CurrentPlayer &&
                            (CombatManager.Instance.CurrentPlayer.transform.position -
                             transform.position).magnitude > 10f)
                        {
                            moveVelocity = Vector3.zero;
                            // insideUnitCircle.normalized gives a unit direction, so the prop
                            // lands 1.125 units from the player in a random direction.
                            transform.position = CombatManager.Instance.CurrentPlayer.transform.position +
                                                 (Vector3)UnityEngine.Random.insideUnitCircle
                                                     .normalized * 1.125f; // 100 pixel
                            Debug.Log("Player is too far away, teleporting to player");
                        }
                    }
                }
            }
        }

        // 스위치 매칭 체크 끝

        //
        // 컷신 기반 이동
        //
        if (requestedActorMove)
        {
            // Only SetCutSceneMoving resets this timer, so it counts total time since the request,
            // not time spent stuck.
            cutSceneMoveTime += Time.deltaTime;

            Vector3 dir = cutSceneTargetPosition - transform.position;

            // Mathf.Sign returns 1 for 0, so a target straight above or below gives
            // currentDirection 1.
            currentDirection = (int)Mathf.Sign(dir.x);

            // 길찾기 사용
            if (IsUsingPathfinding)
            {
                if (repathTimer.Update(Time.deltaTime))
                    CalculatePath(cutSceneTargetPosition);
            }

            // 3초간 움직이지 못하면 텔레포트
            if (cutSceneMoveTime > 3f)
            {
                // After 3 seconds the prop snaps to the target, and the zeroed dir makes the stop
                // branch below end the move in this same frame.
                transform.position = cutSceneTargetPosition;

                dir = Vector3.zero;
            }

            // 도착지에 아직 도착하지 않았으면
            if (dir.magnitude > cutSceneMoveStopDistance)
            {
                if (IsUsingPathfinding)
                {
                    if (IsPathAvailable)
                    {
                        Vector2 moveDir = CurrentPathNode - transform.position;

                        if (moveDir.magnitude < 0.25f)
                        {
                            // On the frame a node is reached moveVelocity keeps its previous
                            // value, so the prop takes one more step along the old heading before
                            // aiming at the next node.
                            MoveNextPathNode();
                        }
                        else
                        {
                            moveVelocity = moveDir.normalized * moveSpeed; // 움직이고
                        }
                    }
                    else
                    {
                        // Path Not Found
                        moveVelocity = Vector3.zero;
                    }
                }
                else
                {
                    moveVelocity = dir.normalized * moveSpeed; // 움직이고
                }
            }
            else
            {
                // Arrival within cutSceneMoveStopDistance (1 unit unless SetCutSceneMoving passed
                // another value) ends the move, and the next frame falls back to the follow
                // branch.
                moveVelocity = Vector3.zero;
                requestedActorMove = false; // 멈춤
            }

            if (requestedActorLookAtDirection)
            {
                // Facing follows velocity rather than dir here, so on arrival the zero velocity
                // gives sign 1 and a scale x of 1.
                currentDirection = (int)Mathf.Sign(moveVelocity.x);
                transform.localScale = new(currentDirection, 1f, 1f);
            }
        }
        else
        {
            // 플레이어를 따라가는 샘이면
            if (followPlayer && CombatManager.Instance && CombatManager.Instance.CurrentPlayer)
            {
                // While a cut scene started by switch matching is still playing, this flag keeps
                // the prop standing still.
                if (currentCutScenePlayer && doNotFollowPlayerDuringCutScene)
                {
                    moveVelocity = Vector3.zero;
                }
                else
                {
                    if (IsUsingPathfinding && repathTimer.Update(Time.deltaTime))
                        CalculatePath(CombatManager.Instance.CurrentPlayer.transform.position);

                    Vector3 playerMovementDirection = CombatManager.Instance.CurrentPlayer.transform.position -
                                                      transform.position;

                    // 플레이어와 너무 멀리 떨어져있으면 순간이동
                    if (playerMovementDirection.magnitude > 20f && teleportDelayTimer.Update(Time.deltaTime))
                    {
                        // The teleport returns early, skipping the isMoving update, facing, the
                        // move itself and the cut-scene cleanup for this frame.
                        moveVelocity = Vector3.zero;
                        transform.position = CombatManager.Instance.CurrentPlayer.transform.position;

                        Debug.Log("Player is too far away, teleporting to player");
                        return;
                    }
                    else
                    {
                        // 플레이어와의 거리가 가까우면
                        float shadowTransformSizeX = 0.5f;

                        // The rendering metadata's size.x widens every distance band below;
                        // without metadata 0.5 is used.
                        if (topdownActorRenderingMetadata)
                            shadowTransformSizeX = topdownActorRenderingMetadata.size.x; // 객체 전체의 피벗으로부터 그림자 크기

                        float magnitude = playerMovementDirection.magnitude;

                        // The bands form hysteresis. With size 0.5, a player closer than 0.75
                        // starts a retreat and one farther than 3 starts an approach, and both
                        // stop once the distance crosses 2.5. The prop therefore settles about 2.5
                        // units away and does not jitter between 0.75 and 3.
                        if (followApproachType == EApproachMovementType.None)
                        {
                            if (magnitude < shadowTransformSizeX + 0.25f)
                                followApproachType = EApproachMovementType.Farther;
                            else if (magnitude > shadowTransformSizeX + 2.5f)
                                followApproachType = EApproachMovementType.Closer;
                        }
                        else if (followApproachType == EApproachMovementType.Closer)
                        {
                            if (magnitude <= 2f + shadowTransformSizeX)
                                followApproachType = EApproachMovementType.None;
                        }
                        else if (followApproachType == EApproachMovementType.Farther)
                        {
                            if (magnitude >= 2f + shadowTransformSizeX)
                                followApproachType = EApproachMovementType.None;
                        }

                        // 방향 전환
                        currentDirection = (int)Mathf.Sign(playerMovementDirection.x);

                        switch (followApproachType)
                        {
                            case EApproachMovementType.None:
                                moveVelocity = Vector3.zero;
                                break;

                            case EApproachMovementType.Farther:
                                moveVelocity = (-playerMovementDirection.normalized) * moveSpeed; // 플레이어로부터 멀어짐
                                break;

                            case EApproachMovementType.Closer:
                                // Approaching uses the path when a seeker exists, standing still
                                // without a path; without a seeker it walks straight to the player.
                                if (!IsUsingPathfinding)
                                {
                                    moveVelocity = playerMovementDirection.normalized * moveSpeed; // 플레이어에게 가까워짐
                                }
                                else if (IsPathAvailable)
                                {
                                    Vector2 moveDir = CurrentPathNode - transform.position;

                                    if (moveDir.magnitude < 0.5f)
                                    {
                                        MoveNextPathNode();
                                    }
                                    else
                                    {
                                        moveVelocity = moveDir.normalized * moveSpeed; // 플레이어에게 가까워짐
                                    }
                                }
                                else
                                {
                                    moveVelocity = Vector3.zero;
                                }

                                break;
                        }
                    }
                }
            }
            else
            {
                moveVelocity = Vector3.zero;
            }
        }

        // The 0.01 threshold drives the IDLE and MOVE animator transitions set in Start.
        if (moveVelocity.magnitude > 0.01f)
            isMoving = true;
        else
            isMoving = false;

        #region Move Speed, Pathfinding

        // 캐릭터 바라보는 방향
        if (lookAtDirection && !currentCutScenePlayer)
            transform.localScale = new(currentDirection, 1f, 1f);

        // 움직임
        if (topdownRigidbodyLocal)
            topdownRigidbodyLocal.RequestMove(moveVelocity * Time.deltaTime);
        else
            transform.position += moveVelocity * Time.deltaTime;

        #endregion
        #region Etc

        // 플레이어 컷신 끝났으면 따라가기 재시작
        if (currentCutScenePlayer && !currentCutScenePlayer.IsPlaying)
            currentCutScenePlayer = null;

        #endregion
    }

    #region Pathfinding

    protected void CalculatePath(Vector3 destination)
    {
        // Clearing the flag first makes IsPathAvailable false until OnPathComplete accepts the new
        // path, so the prop stops while waiting.
        isPathfindingCalculated = false;
        pathDestination = destination;

        // OnPathComplete runs as the seeker's callback, and the destination stored above is what
        // it checks the path end against.
        seeker.StartPath(transform.position, destination, OnPathComplete);
    }

    public bool MoveNextPathNode()
    {
        // 첫 계산 완료후에 진행

        if (isPathfindingCalculated)
            currentPathNodeIdx++;

        // The index only advances after a path was accepted; passing the last node clears the flag
        // and returns true to mark the path finished, otherwise it returns false.
        if (currentPathNodeIdx > calculatedPath.vectorPath.Count - 1)
        {
            isPathfindingCalculated = false;
            return true;
        }

        return false;
    }

    private void OnPathComplete(Pathfinding.Path path)
    {
        // Releasing the previous path and claiming the new one keeps this component's claim only
        // on the path it is using.
        if (calculatedPath != null)
            calculatedPath.Release(this);

        calculatedPath = path;
        calculatedPath.Claim(this);

        // 첫 계산은 시작점으로 부터 얼마나 멀리까지 갈 수 있는지
        if (calculatedPath.vectorPath.Count > 1)
        {
            // Index 0 is the start point, so walking begins at the second node; a single-point
            // path leaves the flag false and is never walked.
            currentPathNodeIdx = 1;

            // 목적지와 비슷한지 체크
            Vector3 lastPosition = calculatedPath.vectorPath[calculatedPath.vectorPath.Count - 1];

            // 0.6666 is a squared distance of about 0.82 units: a path ending 0.8 units from the
            // destination (0.64) is accepted, while one ending 0.9 away (0.81) is not and leaves
            // the prop standing.
            if ((lastPosition - pathDestination).sqrMagnitude < 0.6666f)
                isPathfindingCalculated = true;
        }
        else
        {
            currentPathNodeIdx = 0;
        }
    }

    #endregion

    public void SetCutSceneMoving(bool value, bool lookAtDirection,
        Vector3 targetPosition, float stopDistance = 1f)
    {
        // Calling with false stops the cut-scene move and leaves the stored target values as they
        // were.
        requestedActorMove = value;
        cutSceneMoveTime = 0f;

        if (value)
        {
            requestedActorLookAtDirection = lookAtDirection;
            cutSceneTargetPosition = targetPosition;
            // With a seeker a path is requested at once and movement starts when OnPathComplete
            // accepts it; without one the prop walks straight.
            cutSceneMoveStopDistance = stopDistance;

            // 길찾기 이동일 때만 사용
            if (IsUsingPathfinding)
                CalculatePath(cutSceneTargetPosition);
        }
    }
}
