/*
 * Mirrors one named switch onto groups of objects across the network. The server reads the switch
 * through GetDestinySwitch or GetSwitch, as isDestinySwitch picks, once in OnStartServer and again
 * on each timer tick in Update. It writes the result into the synced currentValue. HookValue then
 * turns targetObject and targetObjects to the value and oppositeObject and oppositeObjects to its
 * inverse. OnStartClient applies the value a client starts with.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// 根据开关状态来控制物体激活的脚本，在客户端与服务端之间同步。
/// 当 isDestinySwitch 为 true 时，使用 SwitchManager.GetDestinySwitch 来获取开关状态；
/// 否则使用 SwitchManager.GetSwitch。
/// </summary>
public class SwitchRelatedProp : NetworkBehaviour
{
    [Tooltip("关联的开关名称")]
    public string relatedSwitch = "";

    [SyncVar(hook = nameof(HookValue))]
    public bool currentValue;

    /// <summary>
    /// Writes go through Mirror's generated SyncVar setter with dirty bit 1, which marks the value
    /// for sync and passes HookValue as the change hook.
    /// </summary>
    public bool NetworkcurrentValue { get => currentValue; set => GeneratedSyncVarSetter(value, ref currentValue, 1uL, HookValue); }

    // 主目标物体（列表中的所有物体也会一并控制）
    public GameObject targetObject;
    public List<GameObject> targetObjects = new List<GameObject>();
    public GameObject oppositeObject;
    public List<GameObject> oppositeObjects = new List<GameObject>();

    public Timer switchCheckDelayTimer = new Timer(0.5f);

    // 区分开关类型：true 使用 GetDestinySwitch，false 使用 GetSwitch
    public bool isDestinySwitch = true;

    /// <summary>
    /// 服务器启动后初始化开关状态
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        // 初始化状态
        if (isDestinySwitch)
            NetworkcurrentValue = SwitchManager.GetDestinySwitch(relatedSwitch);
        else
            NetworkcurrentValue = SwitchManager.GetSwitch(relatedSwitch);
    }

    /// <summary>
    /// 客户端启动后同步当前状态
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        // 根据当前 SyncVar 同步设置物体激活状态
        HookValue(false, currentValue);
    }

    /// <summary>
    /// 仅在服务器上周期性检查开关状态
    /// </summary>
    [ServerCallback]
    void Update()
    {
        // Extra guard besides ServerCallback: nothing is polled unless a server is running.
        if (!NetworkServer.active)
            return;

        if (switchCheckDelayTimer.Update(Time.deltaTime))
        {
            if (isDestinySwitch)
                NetworkcurrentValue = SwitchManager.GetDestinySwitch(relatedSwitch);
            else
                NetworkcurrentValue = SwitchManager.GetSwitch(relatedSwitch);
        }
    }

    /// <summary>
    /// SyncVar hook 回调：当开关状态改变时更新本地物体状态
    /// </summary>
    void HookValue(bool oldValue, bool newValue)
    {
        // 主目标物体
        if (targetObject)
            targetObject.SetActive(newValue);
        if (oppositeObject)
            oppositeObject.SetActive(!newValue);

        // 如果有额外目标物体列表，也一并更新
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
}
