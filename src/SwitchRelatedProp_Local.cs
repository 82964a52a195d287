/*
 * Applies one named switch to groups of objects on this machine only. Start reads the switch
 * through GetDestinySwitch or GetSwitch, as isDestinySwitch picks, and applies it at once. Update
 * re-reads it on each timer tick and calls SetActive only when the value differs from the cached
 * currentValue. SetActive turns targetObject and targetObjects to the value and oppositeObject and
 * oppositeObjects to its inverse.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

/// <summary>
/// 根据开关状态来控制物体激活的脚本，在客户端本地上单独运行的版本，不需要联机同步
/// </summary>
public class SwitchRelatedProp_Local : MonoBehaviour
{
    [Tooltip("关联的开关名称")]
    public string relatedSwitch = "";

    /// <summary>
    /// Last value applied; each poll compares against it so objects are only toggled on a change.
    /// </summary>
    private bool currentValue;

    public GameObject targetObject;
    public List<GameObject> targetObjects = new List<GameObject>();

    public GameObject oppositeObject;
    public List<GameObject> oppositeObjects = new List<GameObject>();

    public Timer switchCheckDelayTimer = new Timer(0.5f);

    // 是否是命运开关
    public bool isDestinySwitch = true;

    /// <summary>
    /// 在 Start 时首次同步开关值到当前设备上
    /// </summary>
    void Start()
    {
        bool switchValue;
        if (isDestinySwitch)
            switchValue = SwitchManager.GetDestinySwitch(relatedSwitch);
        else
            switchValue = SwitchManager.GetSwitch(relatedSwitch);

        currentValue = switchValue;
        SetActive(currentValue);
    }

    /// <summary>
    /// 定时检查开关状态是否发生变化
    /// </summary>
    void Update()
    {
        if (switchCheckDelayTimer.Update(Time.deltaTime))
        {
            bool switchValue;
            if (isDestinySwitch)
                switchValue = SwitchManager.GetDestinySwitch(relatedSwitch);
            else
                switchValue = SwitchManager.GetSwitch(relatedSwitch);

            if (currentValue != switchValue)
            {
                currentValue = switchValue;
                SetActive(currentValue);
            }
        }
    }

    #region 控制物体激活状态
    /// <summary>
    /// 根据 newValue 设置目标物体及其列表中的物体激活状态
    /// </summary>
    private void SetActive(bool newValue)
    {
        // 控制主物体
        if (targetObject)
            targetObject.SetActive(newValue);
        if (oppositeObject)
            oppositeObject.SetActive(!newValue);

        // 控制列表中的所有物体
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
