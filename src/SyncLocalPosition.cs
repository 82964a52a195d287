/*
 * Each LateUpdate copies syncTarget's local position, negating y when flipY is set. It multiplies
 * the scale captured in Awake by the target's x and y scale and leaves z alone. For example,
 * (2,1,1) with a target scale of (-1,0.5,3) gives (-2,0.5,1).
 */
using UnityEngine;
using Mirror;

/// <summary>
/// 同步所挂载的物体的本地位置与缩放
/// </summary>
public class SyncLocalPosition : MonoBehaviour
{
    public Transform syncTarget;
    public bool flipY;
    private Vector3 savedScale;

    void Awake()
    {
        savedScale = transform.localScale;
    }

    void LateUpdate()
    {
        if(syncTarget)
        {
            
            Vector3 localPos = syncTarget.localPosition;
            if(flipY)
                localPos.y *= -1;
            transform.localPosition = localPos;
            Vector3 meg = savedScale;
            meg.x *= syncTarget.localScale.x;
            meg.y *= syncTarget.localScale.y;
            transform.localScale = meg;
        }
    }
}
