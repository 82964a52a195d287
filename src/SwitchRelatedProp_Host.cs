/*
 * Drives the same switch-to-objects mirroring, but polls only on the host. OnStartServer scans the
 * server connections for a player that is both owned and server-side, and OnStartClient also marks
 * the instance as host when it runs on the server. Only a host instance polls the switch in Update
 * and writes a changed value to the synced currentValue. Every instance applies the value through
 * SetActive, via the hook or at client start.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// 根据开关状态来控制物体激活的脚本，仅在host客户端上运行。
/// </summary>
public class SwitchRelatedProp_Host : NetworkBehaviour
{
    [Tooltip("关联的开关名称")]
    public string relatedSwitch = "";

    // 仅在host上存储当前状态，并通过SyncVar同步给其他客户端
    [SyncVar(hook = nameof(OnSwitchValueChanged))]
    public bool currentValue;

    public bool NetworkcurrentValue { get => currentValue; set => GeneratedSyncVarSetter(value, ref currentValue, 1uL, OnSwitchValueChanged); }

    public GameObject targetObject;
    public List<GameObject> targetObjects = new List<GameObject>();
    public GameObject oppositeObject;
    public List<GameObject> oppositeObjects = new List<GameObject>();
    public Timer switchCheckDelayTimer = new Timer(0.5f);

    // true 使用 GetDestinySwitch，false 使用 GetSwitch
    public bool isDestinySwitch = true;

    // 判断当前client是否是host
    private bool isHost = false;

    /// <summary>
    /// 当 currentValue 改变时调用（包括服务器端和客户端）。
    /// 如果是host，表示服务器端的值改变；如果是非host客户端，则收到同步值后进行相应的设置。
    /// </summary>
    void OnSwitchValueChanged(bool oldValue, bool newValue)
    {
        SetActive(newValue);
    }

    /// <summary>
    /// 服务器启动时检查是否存在有host，如果没有，则所有的目标物体保持关闭状态，直到host的本地客户端启动（OnStartClient）
    /// 如果一个host都没有，物体状态始终为关闭
    /// </summary>
    public override void OnStartServer()
    {
        // 判断是否存在host，在服务器端中寻找host玩家
        foreach(var connection in NetworkServer.connections.Values)
        {
            // Connections whose player object has not spawned are skipped, and the first owned,
            // server-side PlayerAvatar ends the scan.
            if(connection.identity != null)
            {
                PlayerAvatar player = connection.identity.GetComponent<PlayerAvatar>();
                if(player.isOwned && player.isServer)
                {
                    isHost = true;
                    break;
                }
            }
        }

        //如果没有host，则关闭所有目标物体
        if(!isHost)
        {
            // With no host found, targets go off and opposites on locally, and the synced value
            // keeps its default.
            SetActive(false);
            return;
        }

        // 只有当存在host时，才更新开关状态
        bool switchValue;
        if (isDestinySwitch)
            switchValue = SwitchManager.GetDestinySwitch(relatedSwitch);
        else
            switchValue = SwitchManager.GetSwitch(relatedSwitch);

        NetworkcurrentValue = switchValue;
    }

    /// <summary>
    /// 客户端启动时按当前同步值设置物体状态（值为默认值时不会触发hook）。
    /// 在服务器上启动客户端的就是host：host玩家在 OnStartServer 时可能还未生成。
    /// </summary>
    public override void OnStartClient()
    {
        // Because isServer is true here only on the host's own client, this enables polling in
        // Update even when OnStartServer returned early.
        if (isServer)
            isHost = true;

        SetActive(currentValue);
    }

    /// <summary>
    /// 仅在host端周期性检查开关状态
    /// </summary>
    void Update()
    {
        // 仅host需要更新
        if (!isHost)
            return;

        if (switchCheckDelayTimer.Update(Time.deltaTime))
        {
            bool switchValue;
            if (isDestinySwitch)
                switchValue = SwitchManager.GetDestinySwitch(relatedSwitch);
            else
                switchValue = SwitchManager.GetSwitch(relatedSwitch);

            // 如果值改变则更新，仅在服务器端上更新该变量，通过mirror同步
            if (currentValue != switchValue)
            {
                NetworkcurrentValue = switchValue;
            }
        }
    }

    #region 物体激活状态
    /// <summary>
    /// 根据 newValue 设置目标物体及其列表中的物体激活状态
    /// </summary>
    private void SetActive(bool newValue)
    {
        if (targetObject)
            targetObject.SetActive(newValue);
        if (oppositeObject)
            oppositeObject.SetActive(!newValue);

        // List entries are dereferenced without a null check, so every entry must be assigned.
        if (targetObjects != null && targetObjects.Count > 0)
        {
            foreach (var obj in targetObjects)
            {
                obj.SetActive(newValue);
            }
        }
        if (oppositeObjects != null && oppositeObjects.Count > 0)
        {
            foreach (var obj in oppositeObjects)
            {
                obj.SetActive(!newValue);
            }
        }
    }
    #endregion
}
