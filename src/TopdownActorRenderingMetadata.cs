/*
 * Holds the sprite, sorting and shadow references of a top-down actor, and treats the body's local
 * y as the actor's height above the ground. Centre positions and a hitbox layer are derived from
 * that height and from size. Sorting calls prefer the SortingGroup over the SpriteRenderer, and
 * Awake provides the shadow that the shadow methods toggle or destroy.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class TopdownActorRenderingMetadata : MonoBehaviour, IHitboxYLayerChecker
{
    [Header("Body")]
    public SortingGroup bodyWrapper;
    public Transform body;
    public SpriteRenderer bodyRenderer;
    public Animator2D_Basic animator;

    [Header("Shadow")]
    public Shadow shadowInstance;

    [Header("Shadow")]
    public bool createCustomShadow = false;
    public Sprite customShadowSprite = null;

    [Header("Size")] public Vector2 size = Vector2.one;

    public Shadow Shadow { get; private set; }

    /// <summary>
    /// Body의 상대 위치를 바꿔서 캐릭터의 높이를 바꾸는 프로퍼티
    /// </summary>
    public float YPos
    {
        get
        {
            //롤의 Body height를 기준으로 해서 현재 Height 참조
            return body.transform.localPosition.y;
        }
        set
        {
            // Only y is replaced, so the body's x and z stay as they are.
            Vector3 v3 = body.transform.localPosition;
            v3.y = value;
            body.transform.localPosition = v3;
        }
    }

    public float CenterYPos
    {
        get
        {
            // Height plus half the box height: a body y of 1 with size.y of 2 gives 2.
            return body.transform.localPosition.y + (size.y * 0.5f);
        }
    }

    public Vector3 Position_Center
    {
        get => transform.position + new Vector3(0, CenterYPos);
    }

    public Vector3 Position_Center_JustSize
    {
        // Ignores height and gives the centre as if the body stood on the ground.
        get => transform.position + new Vector3(0, size.y * 0.5f);
    }

    public int HitboxLayer
    {
        // Each 2 units of height make one layer, and negative heights read as 0. A body y of 3
        // gives floor(1.5) = 1.
        get => Mathf.FloorToInt(Mathf.Max(0, body.transform.localPosition.y * 0.5f));
    }

    public int SortingOrder
    {
        get
        {
            if (bodyWrapper)
                return bodyWrapper.sortingOrder;
            else if (bodyRenderer)
                return bodyRenderer.sortingOrder;
            else
                return 0;
        }
    }

    private void Awake()
    {
        // An assigned shadow is used as it is. Otherwise one is loaded from Resources, except when
        // createCustomShadow is set with no sprite; then Shadow stays null and the shadow methods
        // do nothing.
        if (shadowInstance)
            this.Shadow = shadowInstance;
        else if (!createCustomShadow || customShadowSprite)
        {
            //3_0. 그림자 생성
            var go = Instantiate(Resources.Load<GameObject>("Shadow"), transform);
            go.transform.localPosition = Vector2.zero;
            Shadow = go.GetComponent<Shadow>();
            Shadow.Initialize(this, createCustomShadow, customShadowSprite);
        }
    }

    private void OnDrawGizmos()
    {
        Vector3 pos;

        if (body)
            pos = body.transform.position;
        else if (bodyWrapper)
            pos = bodyWrapper.transform.position;
        else
        {
            Debug.LogError("body를 찾을 수 없음.", gameObject);
            pos = transform.position;
        }
        // The box is raised by half its height so that its bottom edge sits at the body.
        Gizmos.DrawWireCube(pos + new Vector3(0, size.y * 0.5f), size);
    }

    public void SetSortingLayer(string sortingLayerName)
    {
        if (bodyWrapper)
            bodyWrapper.sortingLayerName = sortingLayerName;
        else if (bodyRenderer)
            bodyRenderer.sortingLayerName = sortingLayerName;
    }

    public void SetActiveShadow(bool active)
    {
        if (Shadow)
        {
            if (active)
                Shadow.gameObject.SetActive(true);
            else
                Shadow.gameObject.SetActive(false);
        }
    }

    public void InactiveShadow()
    {
        SetActiveShadow(false);
    }

    public void ActiveShadow()
    {
        SetActiveShadow(true);
    }

    public void DestoryShadow()
    {
        if (Shadow)
        {
            Destroy(Shadow.gameObject);
            // Cleared so that later shadow calls skip the destroyed object.
            Shadow = null;
        }
    }
}
