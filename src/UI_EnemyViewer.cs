/*
 * Keeps a marker on screen for each Normal creature that the combat manager reports while a player
 * is connected. Connect subscribes to the add and remove events and replays the creatures that
 * already exist; Disconnect unsubscribes and destroys every marker. Each frame, Update moves each
 * marker to its creature, clamps it to the camera edges and rotates it by the angle from the
 * creature to the player. On timer ticks a marker is shown only if it was clamped and its creature
 * is hostile to the player's faction.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_EnemyViewer : UIBase, IUIPlayerSettable
{
    public RectTransform contentParent;

    public UI_EnemyViewerElement enemyCursorPrefab;

    /// <summary>
    /// Keyed by creature. Entries leave only through HandleCreatureRemoved or Disconnect, so Update
    /// skips destroyed keys or markers with Unity's null checks.
    /// </summary>
    Dictionary<UnitAvatar, UI_EnemyViewerElement> eachEnemyIcons = new();

    PlayerAvatar playerAvatar;

    /// <summary>
    /// Marker visibility changes only on frames where this timer's Update returns true, so showing
    /// or hiding can lag by up to that period.
    /// </summary>
    private Timer updateRenderTimer = new Timer(0.75f);

    private void Update()
    {
        if (!playerAvatar)
        {
            return;
        }

        bool timeIsUp = updateRenderTimer.Update(Time.deltaTime);

        foreach (var enemyIcon in eachEnemyIcons)
        {
            if (enemyIcon.Key && enemyIcon.Value)
            {
                if (enemyIcon.Key.IsDead)
                {
                    // A dead creature keeps its marker but the marker is parked far away, and the
                    // visibility step below is skipped for it.
                    enemyIcon.Value.transform.position = new Vector3(-999, -999, -999);
                    continue;
                }

                Vector3 worldPos = enemyIcon.Key.transform.position;

                bool isOffScreen = false;
                if (GameCamera.Instance)
                {
                    // 2. 레터박스(카메라) 계산
                    float camHeight = GameCamera.Instance.Camera.orthographicSize;
                    // This is the half-width. For example, with orthographic size 5 and aspect 1.6
                    // it is 8, so with the camera at x 0 a creature at x -20 is pulled to -8 +
                    // 0.3125 = -7.6875 and flagged.
                    float camWidth = camHeight * GameCamera.Instance.Camera.aspect;
                    Vector3 camPos = GameCamera.Instance.transform.position;

                    // 3. 개체 방향 (화살표 표시가 가능한지 체크)
                    Vector3 diff = camPos - worldPos;

                    // Clamping runs only when the camera sits at most 200 units right of and above
                    // the creature on each axis. Any other creature keeps its raw position and is
                    // not flagged.
                    if (diff.x <= 200 && diff.y <= 200)
                    {
                        // 3. 클램핑 (화면 안으로 밀어넣기)
                        if (worldPos.x <= camPos.x - camWidth + 5f / 16)
                        {
                            isOffScreen = true;
                            worldPos.x = (camPos.x - camWidth + 5f / 16);
                        }
                        else if (worldPos.x >= camPos.x + camWidth - 5f / 16)
                        {
                            isOffScreen = true;
                            worldPos.x = (camPos.x + camWidth - 5f / 16);
                        }

                        if (worldPos.y <= camPos.y - camHeight + 5f / 16)
                        {
                            isOffScreen = true;
                            worldPos.y = (camPos.y - camHeight + 5f / 16);
                        }
                        else if (worldPos.y >= camPos.y + camHeight - 5f / 16)
                        {
                            isOffScreen = true;
                            worldPos.y = (camPos.y + camHeight - 5f / 16);
                        }
                    }

                    // The marker takes the clamped point, but the rotation below uses the
                    // creature's real position relative to the player.
                    enemyIcon.Value.transform.position = worldPos;

                    // 4. 회전 처리 (어디에서 왔는지 표시)
                    enemyIcon.Value.image.transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(enemyIcon.Key.transform.position, playerAvatar.transform.position));
                }
                else
                {
                    // With no game camera, isOffScreen stays false, so the next tick hides the
                    // marker.
                    enemyIcon.Value.transform.position = worldPos;
                }

                // 게임 렌더링 넘어가는 타이밍에 한해 체크 (최적화)
                if (timeIsUp)
                {
                    // If the creature's direct-attack hostile layers share no bit with the
                    // player's faction layer, the marker stays hidden even when clamped.
                    if ((enemyIcon.Key.GetHostileFactionLayers(EDamageFromType.DirectAttack) & RuntimeFactionManager.Instance.FindFactionLayer(playerAvatar.faction)) == 0)
                    {
                        isOffScreen = false;
                    }
                    enemyIcon.Value.gameObject.SetActive(isOffScreen);
                }
            }
        }
    }


    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        CombatManager.Instance.OnAddedCreature += HandleCreatureAdded;
        CombatManager.Instance.OnRemovedCreature += HandleCreatureRemoved;

        // Creatures that existed before connecting go through the same handler, so they get
        // markers too.
        foreach (var item in CombatManager.Instance.AllCreatures)
        {
            HandleCreatureAdded(item);
        }
    }

    public void Disconnect()
    {
        playerAvatar = null;
        CombatManager.Instance.OnAddedCreature -= HandleCreatureAdded;
        CombatManager.Instance.OnRemovedCreature -= HandleCreatureRemoved;
        foreach (var item in eachEnemyIcons.Values)
        {
            if (item)
            {
                Destroy(item.gameObject);
            }
        }
        eachEnemyIcons.Clear();
    }

    /// <summary>
    /// The player and every monsterType other than Normal get no marker. A creature added twice
    /// overwrites its dictionary slot.
    /// </summary>
    private void HandleCreatureAdded(UnitAvatar obj)
    {
        if (obj is PlayerAvatar)
        {
            return;
        }

        if (obj.monsterType == EMonsterType.Normal)
        {
            var newIcon = Instantiate(enemyCursorPrefab, contentParent);
            eachEnemyIcons[obj] = newIcon;
        }
    }

    private void HandleCreatureRemoved(UnitAvatar obj)
    {
        if (eachEnemyIcons.ContainsKey(obj))
        {
            if (eachEnemyIcons[obj])
            {
                Destroy(eachEnemyIcons[obj].gameObject);
            }
            eachEnemyIcons.Remove(obj);
        }
    }
}
